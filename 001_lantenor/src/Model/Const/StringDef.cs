/*
 * Shared string constants: a default analytic rule, the main executable's name, a config key and a
 * sign type.
 */
namespace DravaLio.WinPos.Model.Const
{
    public class StringDef
    {
        public const string DefaultAnalyticRule = @"1B,51,41;0;0;0D";
        internal const string MainProcessFileName = "lantenor.exe";
        internal const string ConfigEncodeKey = "CHANGEME";
        internal const string SignType = "RSA";
    }
}
