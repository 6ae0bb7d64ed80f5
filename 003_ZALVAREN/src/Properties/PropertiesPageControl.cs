/*
 * Displays the properties text as a read-only, wrapping, monospaced text area under a title and a
 * thin gray rule. Each Update call builds a new layout from the current Text and replaces the
 * panel's content.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.Commands;

namespace ZALVAREN.Properties;
class
    PropertiesPageControl : Panel
{
    public string Text { get; set; } = "empty";

    public PropertiesPageControl()
    {
        // Building once here shows the placeholder "empty" until the page sets Text and calls
        // Update.
        Update();
    }

    public void Update()
    {
        DynamicLayout layout = new DynamicLayout();
        layout.DefaultSpacing = new Eto.Drawing.Size(5, 5);
        layout.Padding = new Padding(10);
        // The text area takes its width from the panel's client size at the time of this call.
        layout.ClientSize = ClientSize;

        Button button = new Button();
        button.Text = "Info";
        button.Click += (sender, e) => OnInfoClick();
        RichTextArea element;
        element = new RichTextArea();
        element.Text = Text;
        element.Width = layout.ClientSize.Width;
        element.Height = 600;
        element.Wrap = true;
        element.ReadOnly = true;
        element.BackgroundColor = layout.BackgroundColor;
        element.Border = Eto.Forms.BorderType.None;
        element.Font = new Font("Courier New", 10);
        Eto.Forms.Label label = new Eto.Forms.Label();
        label.Text = "ZALVAREN Object Properties";
        label.TextAlignment = TextAlignment.Left;
        label.VerticalAlignment = VerticalAlignment.Top;
        label.Font = new Font("Courier New", 12);

        layout.Add(label);
        Panel separator = new Panel();
        separator.Height = 1;
        separator.BackgroundColor = Eto.Drawing.Colors.Gray;
        layout.AddSeparateRow(separator);
        layout.AddSeparateRow(xscale: true, yscale: true, controls: new Control[] { element });

        Content = layout;
    }


    protected void OnInfoClick()
    {
        Log.Info("ZALVAREN Plugin", $"(c) Example University, Sample Labs, Demo Partners", RunMode.Interactive);
    }
}
