/*
 * Builds fixed AssetsTools.NET template trees for two text components: the built-in UI Text and
 * TextMeshProUGUI. Each tree starts from CreateBase, which makes a root named "Base" with the four
 * header fields. Each field is then built with CreateField, which adds the inner children for
 * color, pointer and array types. Both templates share the same graphic fields and cull-state
 * event block. The Text template then adds the font settings and text, while the TMP template adds
 * only its text and font asset fields.
 */
using System.Collections.Generic;
using AssetsTools.NET;

namespace UniversalPatcherGUI
{
    public static class ManualTemplateGenerator
    {
        /// <summary>
        /// Children are added in the order they are read, so their order here fixes the binary
        /// layout. The order is header, graphic fields, the cull-state event, font settings and
        /// finally m_Text.
        /// </summary>
        public static AssetTypeTemplateField GetUnityTextTemplate()
        {
            var root = CreateBase("Text");
            
            root.Children.Add(CreateField("m_Material", "PPtr<Material>", AssetValueType.None));
            root.Children.Add(CreateField("m_Color", "ColorRGBA", AssetValueType.None));
            root.Children.Add(CreateField("m_RaycastTarget", "bool", AssetValueType.Bool));
            root.Children.Add(CreateField("m_Maskable", "bool", AssetValueType.Bool));
            
            // Configurable set - OnCullStateChanged
            var culling = CreateField("m_OnCullStateChanged", "CullStateChangedEvent", AssetValueType.None);
            var persistent = CreateField("m_PersistentCalls", "PersistentCallGroup", AssetValueType.None);
            // CreateField has already given this array its "size" child. The element template
            // "data" is added after it, giving the size-then-element order an array node needs.
            var calls = CreateField("m_Calls", "Array", AssetValueType.Array);
            var call = CreateField("data", "PersistentCall", AssetValueType.None);
            call.Children.Add(CreateField("m_Target", "PPtr<Object>", AssetValueType.None));
            call.Children.Add(CreateField("m_MethodName", "string", AssetValueType.String));
            call.Children.Add(CreateField("m_Mode", "int", AssetValueType.Int32));
            var args = CreateField("m_Arguments", "ArgumentCache", AssetValueType.None);
            args.Children.Add(CreateField("m_ObjectArgument", "PPtr<Object>", AssetValueType.None));
            args.Children.Add(CreateField("m_ObjectArgumentAssemblyTypeName", "string", AssetValueType.String));
            args.Children.Add(CreateField("m_IntArgument", "int", AssetValueType.Int32));
            args.Children.Add(CreateField("m_FloatArgument", "float", AssetValueType.Float));
            args.Children.Add(CreateField("m_StringArgument", "string", AssetValueType.String));
            args.Children.Add(CreateField("m_BoolArgument", "bool", AssetValueType.Bool));
            call.Children.Add(args);
            call.Children.Add(CreateField("m_CallState", "int", AssetValueType.Int32));
            // "data" describes one PersistentCall element, with target, method name, mode, the
            // argument cache and call state in that order.
            calls.Children.Add(call);
            persistent.Children.Add(calls);
            culling.Children.Add(persistent);
            root.Children.Add(culling);

            // FontData
            var fontData = CreateField("m_FontData", "FontData", AssetValueType.None);
            // The font block is one nested node: a font pointer, then sizes, style and layout
            // settings, ending with line spacing as a float.
            fontData.Children.Add(CreateField("m_Font", "PPtr<Font>", AssetValueType.None));
            fontData.Children.Add(CreateField("m_FontSize", "int", AssetValueType.Int32));
            fontData.Children.Add(CreateField("m_FontStyle", "int", AssetValueType.Int32));
            fontData.Children.Add(CreateField("m_BestFit", "bool", AssetValueType.Bool));
            fontData.Children.Add(CreateField("m_MinSize", "int", AssetValueType.Int32));
            fontData.Children.Add(CreateField("m_MaxSize", "int", AssetValueType.Int32));
            fontData.Children.Add(CreateField("m_Alignment", "int", AssetValueType.Int32));
            var alignByGeometry = CreateField("m_AlignByGeometry", "bool", AssetValueType.Bool);
            // Not aligned: m_RichText's byte follows it directly.
            alignByGeometry.IsAligned = false;
            fontData.Children.Add(alignByGeometry);
            fontData.Children.Add(CreateField("m_RichText", "bool", AssetValueType.Bool));
            fontData.Children.Add(CreateField("m_HorizontalOverflow", "int", AssetValueType.Int32));
            fontData.Children.Add(CreateField("m_VerticalOverflow", "int", AssetValueType.Int32));
            fontData.Children.Add(CreateField("m_LineSpacing", "float", AssetValueType.Float));
            root.Children.Add(fontData);

            // The text string is the last child, so it is reached only after every field above
            // parses with the right size.
            root.Children.Add(CreateField("m_Text", "string", AssetValueType.String));

            return root;
        }

        /// <summary>
        /// Returns the same leading layout as the Text template, but the tree ends after the text
        /// and font asset pointer. Reading stops there and does not cover any later TextMeshPro
        /// fields.
        /// </summary>
        public static AssetTypeTemplateField GetTMPTemplate()
        {
            // Shares the header and culling event layout with the Text template.
            var root = CreateBase("TextMeshProUGUI");

            // Replica of typical TMP standard layout
            root.Children.Add(CreateField("m_Material", "PPtr<Material>", AssetValueType.None));
            root.Children.Add(CreateField("m_Color", "ColorRGBA", AssetValueType.None));
            root.Children.Add(CreateField("m_RaycastTarget", "bool", AssetValueType.Bool));
            root.Children.Add(CreateField("m_Maskable", "bool", AssetValueType.Bool));
            
            // Configurable set - OnCullStateChanged
            var culling = CreateField("m_OnCullStateChanged", "CullStateChangedEvent", AssetValueType.None);
            var persistent = CreateField("m_PersistentCalls", "PersistentCallGroup", AssetValueType.None);
            var calls = CreateField("m_Calls", "Array", AssetValueType.Array);
            var call = CreateField("data", "PersistentCall", AssetValueType.None);
            call.Children.Add(CreateField("m_Target", "PPtr<Object>", AssetValueType.None));
            call.Children.Add(CreateField("m_MethodName", "string", AssetValueType.String));
            call.Children.Add(CreateField("m_Mode", "int", AssetValueType.Int32));
            var args = CreateField("m_Arguments", "ArgumentCache", AssetValueType.None);
            args.Children.Add(CreateField("m_ObjectArgument", "PPtr<Object>", AssetValueType.None));
            args.Children.Add(CreateField("m_ObjectArgumentAssemblyTypeName", "string", AssetValueType.String));
            args.Children.Add(CreateField("m_IntArgument", "int", AssetValueType.Int32));
            args.Children.Add(CreateField("m_FloatArgument", "float", AssetValueType.Float));
            args.Children.Add(CreateField("m_StringArgument", "string", AssetValueType.String));
            args.Children.Add(CreateField("m_BoolArgument", "bool", AssetValueType.Bool));
            call.Children.Add(args);
            call.Children.Add(CreateField("m_CallState", "int", AssetValueType.Int32));
            calls.Children.Add(call);
            persistent.Children.Add(calls);
            culling.Children.Add(persistent);
            root.Children.Add(culling);

            // The TMP text field is the lower-case "m_text", unlike "m_Text" in the Text template,
            // so lookups by name must use the right spelling.
            root.Children.Add(CreateField("m_text", "string", AssetValueType.String));
            root.Children.Add(CreateField("m_fontAsset", "PPtr<TMP_FontAsset>", AssetValueType.None));
            
            return root;
        }

        /// <summary>
        /// Every template root is named "Base" and takes the given type name. Its first four
        /// children are the game object pointer, the enabled flag, the script pointer and the name.
        /// </summary>
        private static AssetTypeTemplateField CreateBase(string type)
        {
            var f = new AssetTypeTemplateField();
            f.Name = "Base";
            f.Type = type;
            f.ValueType = AssetValueType.None;
            f.IsAligned = true;
            f.HasValue = false;
            f.Children = new List<AssetTypeTemplateField>();
            
            // Standard header for MonoScript-based assets
            f.Children.Add(CreateField("m_GameObject", "PPtr<GameObject>", AssetValueType.None));
            // The enabled flag is read as a single unsigned byte, not as a bool.
            f.Children.Add(CreateField("m_Enabled", "UInt8", AssetValueType.UInt8));
            f.Children.Add(CreateField("m_Script", "PPtr<MonoScript>", AssetValueType.None));
            f.Children.Add(CreateField("m_Name", "string", AssetValueType.String));
            
            return f;
        }

        /// <summary>
        /// Builds a leaf or container node and, depending on its type string or value type, adds
        /// the fixed children that type needs. Every node is marked aligned unless the caller
        /// changes it afterwards.
        /// </summary>
        private static AssetTypeTemplateField CreateField(string name, string type, AssetValueType valType)
        {
            var f = new AssetTypeTemplateField();
            f.Name = name;
            f.Type = type;
            f.ValueType = valType;
            f.Children = new List<AssetTypeTemplateField>();
            // Only primitive nodes carry a value; containers (None) and arrays (Array) hold their
            // data in children.
            if (valType == AssetValueType.Array || valType == AssetValueType.None) f.HasValue = false;
            else f.HasValue = true;
            f.IsAligned = true;

            // Expansion of color, PPtr and array types
            if (type == "ColorRGBA")
            {
                // A color expands into four float children in r, g, b, a order.
                f.Children.Add(CreateField("r", "float", AssetValueType.Float));
                f.Children.Add(CreateField("g", "float", AssetValueType.Float));
                f.Children.Add(CreateField("b", "float", AssetValueType.Float));
                f.Children.Add(CreateField("a", "float", AssetValueType.Float));
            }
            else if (type.StartsWith("PPtr"))
            {
                // Any type starting with "PPtr" expands into a 32-bit file ID followed by a 64-bit
                // path ID.
                f.Children.Add(CreateField("m_FileID", "int", AssetValueType.Int32));
                f.Children.Add(CreateField("m_PathID", "SInt64", AssetValueType.Int64));
            }
            else if (valType == AssetValueType.Array)
            {
                // Array nodes are flagged as arrays and start with their "size" child; callers
                // then add the element template, as with m_Calls.
                f.IsArray = true;
                f.Children.Add(CreateField("size", "int", AssetValueType.Int32));
            }
            
            return f;
        }
    }
}
