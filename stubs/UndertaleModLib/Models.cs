// Stand-in for UndertaleModLib.Models: the game-data records the UI+ V2.0.0 mod creates and reads.
using System.Collections.Generic;

namespace UndertaleModLib.Models
{
    public class UndertaleString
    {
        public string Content { get; set; }
        public UndertaleString(string content) { Content = content; }
        public override string ToString() => Content;
    }

    public class UndertaleSprite
    {
        public UndertaleString Name { get; set; }
    }

    public class UndertaleGameObject
    {
        public UndertaleString Name { get; set; }
        public UndertaleSprite Sprite { get; set; }
        public bool Persistent { get; set; }
        public bool Awake { get; set; }
        public List<EventAction> EventHandlerFor { get; set; } = new List<EventAction>();

        public class EventAction { }
    }

    // GameMaker's object event kinds.
    public enum EventType : uint
    {
        Create, Destroy, Alarm, Step, Collision, Keyboard, Mouse, Other, Draw, KeyPress, KeyRelease, Trigger, CleanUp, Gesture, PreCreate
    }
}
