// Stand-in for LibCpp2IL's Il2CppTypeReflectionData: a type as a field or base class refers to it.
namespace LibCpp2IL
{
    public class Il2CppTypeReflectionData
    {
        private readonly string fullName;

        internal Il2CppTypeReflectionData(string fullName)
        {
            this.fullName = fullName;
        }

        /// <summary>The full type name as the metadata writes it, e.g. "System.String" or "Game.Item[]".</summary>
        public override string ToString() => fullName;
    }
}
