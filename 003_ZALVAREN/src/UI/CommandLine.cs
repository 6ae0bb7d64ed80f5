/*
 * Wraps Rhino command-line prompts in small helpers. Option offers named choices and reports the
 * zero-based pick, and DialogYesNo is a two-choice Option. Options registers a list of Option
 * objects on one GetOption; after the single Get, it runs a follow-up file dialog, string prompt
 * or list read for the picked option and writes the result back into that Option.
 * SelectZalvarenGroup picks breps and hands them to Utilities.CheckZALVARENGroup, which decides
 * whether they form a valid group.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using ZALVAREN.Extensions;

// ReSharper disable StringCompareToIsCultureSpecific

namespace ZALVAREN.UI
{
    public class CommandLine
    {
        public static Rhino.Commands.Result Option(string message, string[] options, int defaultIndex,
            out int chosenIndex)
        {
            return Option(message, options, null, defaultIndex, out chosenIndex);
        }

        /// <summary>
        /// chosenIndex starts as defaultIndex and is only replaced when the prompt succeeds. Any
        /// other command result is returned as is, with chosenIndex left at the default.
        /// </summary>
        public static Rhino.Commands.Result Option(string message, string[] options, string[] values, int defaultIndex,
            out int chosenIndex)
        {
            var go = new GetOption();
            go.SetCommandPrompt(message);
            go.AcceptNothing(true);
            go.AcceptEnterWhenDone(true);

            int count = options.Length;
            List<int> cardList = new List<int>(count);

            for (int i = 0; i < count; i++)
            {
                // Value labels are used only when values covers every option; otherwise all
                // options get plain names.
                if (values != null && values.Length >= options.Length)
                {
                    go.AddOption(Rhino.Input.RhinoGet.StringToCommandOptionName(options[i], values[i]));
                }
                else
                {
                    go.AddOption(Rhino.Input.RhinoGet.StringToCommandOptionName(options[i]));
                }

                cardList.Add(i);
            }

            // An out-of-range defaultIndex gets no prompt default, but pressing Enter still
            // returns it as chosenIndex.
            if (defaultIndex >= 0 && defaultIndex < options.Length)
                go.SetCommandPromptDefault(Rhino.Input.RhinoGet.StringToCommandOptionName(options[defaultIndex]));

            chosenIndex = defaultIndex;
            go.Get();

            // AcceptNothing makes Enter a success with no option, so go.Option() is null and the
            // default is kept. Rhino numbers options from 1, so with options A, B, C, clicking B
            // gives Index 2 and chosenIndex 1.
            if (go.CommandResult() == Result.Success)
            {
                int optionIndex =
                    go.Option() == null ? defaultIndex + 1 : go.Option().Index;
                chosenIndex = optionIndex - 1;
            }
            else
                return go.CommandResult();

            return Result.Success;
        }

        /// <summary>
        /// yes sits at index 0 and no at index 1, so defaultStatus true makes yes the default. On
        /// cancel or failure, result keeps defaultStatus and the non-success result is returned.
        /// </summary>
        public static Result DialogYesNo(string message, string yes, string no, bool defaultStatus, out bool result)
        {
            var options = new[] { yes, no };
            int defaultIndex = !defaultStatus ? 1 : 0;
            int newIndex = defaultIndex;
            result = defaultStatus;
            var ret = Option(message, options, defaultIndex, out newIndex);
            if (ret == Result.Success)
            {
                if (newIndex == 0)
                {
                    result = true;
                    return ret;
                }
                else
                {
                    result = false;
                }
            }

            return ret;
        }

        /// <summary>
        /// Any non-success outcome, including cancel, falls back to defaultStatus, so callers get a
        /// plain bool.
        /// </summary>
        public static bool DialogYesNo(string message, bool defaultStatus)
        {
            bool result;
            var res = DialogYesNo(message, "Yes", "No", defaultStatus, out result);
            if (res != Result.Success)
                result = defaultStatus;
            return result;
        }

        /// <summary>
        /// Handles one Get only. Picks of number, toggle or color options are written by Rhino into
        /// the Option's own fields through the ref arguments. specialOpts maps the index each
        /// SetOption returns to the option's position in the list, so the follow-up can find the
        /// picked option.
        /// </summary>
        public static Rhino.Commands.Result Options(string message, List<Option> options)
        {
            Rhino.Commands.Result res = Rhino.Commands.Result.Nothing;
            var go = new GetOption();
            var specialOpts = new Dictionary<int, int>();
            int idx = 0;
            foreach (var option in options)
            {
                int ret = option.SetOption(ref go);
                // storing which option is a string, file path or list
                if (option.String != null || option.Path != null || option.List != null)
                {
                    specialOpts[ret] = idx;
                }

                idx++;
            }

            go.SetCommandPrompt(message);
            var o = go.Get();
            res = go.CommandResult();
            int index = go.OptionIndex();
            // The follow-up runs only when the user clicked one of the string, path or list
            // options recorded above.
            if (o == GetResult.Option && res.ToBool() && specialOpts.ContainsKey(index))
            {
                Option specialOption = options[specialOpts[index]];
                if (specialOption.Path != null)
                {
                    // The stored path is split into name, folder and extension to prefill the
                    // dialog. An empty path leaves the folder empty.
                    string filename = specialOption.Path.Item1;
                    string fn = Path.GetFileName(filename);
                    string dir = "";
                    if (filename != "")
                        dir = Path.GetDirectoryName(filename);
                    string ext = Path.GetExtension(filename);
                    string filter = specialOption.Path.Item2;
                    bool save = specialOption.Path.Item3;
                    if (save)
                    {
                        var sfd = new SaveFileDialog { FileName = fn, InitialDirectory = dir, Title = specialOption.Prompt, Filter = filter };
                        bool resO = sfd.ShowSaveDialog();
                        if (resO)
                        {
                            // Only a confirmed dialog replaces Path, and it keeps the filter and
                            // save flag. Cancelling keeps the old path and turns res into a
                            // non-success result.
                            specialOption.Path = new Tuple<string, string, bool>(sfd.FileName, filter, save);
                        }

                        res = resO.ToResult();
                    }
                    else
                    {
                        var ofd = new OpenFileDialog { FileName = fn, InitialDirectory = dir, Title = specialOption.Prompt, Filter = filter, MultiSelect = false, DefaultExt = ext };
                        bool resO = ofd.ShowOpenDialog();
                        if (resO)
                        {
                            specialOption.Path = new Tuple<string, string, bool>(ofd.FileName, filter, save);
                        }

                        res = resO.ToResult();
                    }
                }
                else if (specialOption.List != null)
                {
                    // Rhino already cycled the list option, so only its new current index is
                    // copied into the tuple.
                    specialOption.List = new Tuple<List<string>, int>(specialOption.List.Item1, go.Option().CurrentListOptionIndex);
                    res = go.CommandResult();
                }
                else if (specialOption.String != null)
                {
                    var text = specialOption.String;
                    var go2 = new GetString();
                    go2.SetDefaultString(text);
                    go2.SetCommandPrompt(specialOption.Prompt);
                    // Any outcome other than a typed string keeps the previous text.
                    if (go2.GetLiteralString() == GetResult.String)
                        text = go2.StringResult();
                    specialOption.String = text;
                    res = go2.CommandResult();
                }
            }
            return res;

        }

        /// <summary>
        /// On any selection failure, groupIndex is -1, the list is empty and the prompt's result is
        /// returned. A -1 from the group check turns into Cancel.
        /// </summary>
        public static Result SelectZalvarenGroup(string message, out int groupIndex, out List<EBrep> enhancedBreps)
        {
            var go = new GetObject();
            go.SetCommandPrompt(message);
            go.GeometryFilter = Rhino.DocObjects.ObjectType.Brep;
            go.SubObjectSelect = false;
            go.GroupSelect = true;
            // At least one object, with no upper limit. GroupSelect makes picking one member
            // select its whole group.
            go.GetMultiple(1, 0);
            if (go.CommandResult() != Result.Success)
            {
                groupIndex = -1;
                enhancedBreps = new List<EBrep>(); 
                return go.CommandResult();
            }
            (int index, List<EBrep> list) = Utilities.CheckZALVARENGroup(go.Objects());

            groupIndex = index;
            enhancedBreps = list;
            if (groupIndex == -1)
                return Rhino.Commands.Result.Cancel;

            return Rhino.Commands.Result.Success;
        }
    }
}
