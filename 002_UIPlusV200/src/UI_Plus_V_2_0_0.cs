/*
 * Adds one new persistent game object to the loaded game data when the mod patches. PatchMod
 * supplies the object settings and passes them to CreateGameObject. CreateGameObject builds the
 * object, sets its name, optional sprite, persistence and awake flag, then appends it to the
 * data's object list. ScriptSet only holds a name, a file, an event type and a subtype.
 */
using System;
using System.Collections.Generic;
using UndertaleModLib;
using UndertaleModLib.Scripting;
using UndertaleModLib.Util;
using ModShardLauncher;
using UndertaleModLib.Models;
using System.IO;
using ModShardLauncher.Mods;
using UndertaleModLib.Decompiler;

namespace UI_Plus_V_2_0_0
{
    public class UI_Plus_V_2_0_0 : Mod
    {
        // @formatter:ignore
        public override string Author { get => "示例工作室"; }
        public override string Name { get => "UI+ V2.0.0"; }
        public override string Description { get => "作者：Lannolia"; }
        public override string Version { get => "1.0.0"; }
        // @formatter:ignore
        public override void PatchMod()
        {
            //新建物体
            {
                string sprName = ""; // 物体将使用的精灵名称，代词：spr
                bool persistent = true;
                bool awake = true; // 物体是否激活
                // bool.ToString gives "True", which CreateGameObject matches against "true"
                // ignoring case, so the object comes out persistent.
                CreateGameObject("obj_Lannolia_UI_GameObject", sprName, persistent.ToString(), awake);
            } // 这一部分是所有自定义物体的地方，按照如下格式书写；记得先把Mod.json内Is_Patch设为false
        }
        public UndertaleGameObject CreateGameObject(string objName, string sprName = "", string persistentText = "", bool persistent = false, bool awake = true)
        {
            var gmDataClassInstance = new UndertaleGameObject();

            gmDataClassInstance.Name = Data.Strings.MakeString(objName);
            // An empty sprite name leaves Sprite unset, so the object has no sprite.
            if (String.IsNullOrEmpty(sprName) == false)
                gmDataClassInstance.Sprite = Data.Sprites.ByName(sprName);
            if (String.Equals(persistentText, "true", StringComparison.OrdinalIgnoreCase))
                gmDataClassInstance.Persistent = true;
            else
                gmDataClassInstance.Persistent = false;
            // The object starts with an empty event list, and no events are attached here.
            gmDataClassInstance.EventHandlerFor = new System.Collections.Generic.List<UndertaleGameObject.EventAction>();
            if (awake == true)
                gmDataClassInstance.Awake = true;

            Data.GameObjects.Add(gmDataClassInstance);
            return gmDataClassInstance;
        }
    }
    public class ScriptSet
    {
        public string Name;
        public string File;
        public UndertaleModLib.Models.EventType Type;
        public uint Subtype;
    }
}
