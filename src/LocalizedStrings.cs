/*
 * Looks up this kit's localized strings by numeric id, using the LocalizedStrings type as the key,
 * with the literal text passed alongside each id.
 */
namespace TELTATRO.CatapultHeaderFileExporterKit
{
    internal abstract class LocalizedStrings : TELTATRO.CoreKit.StringManager
    {
        public static string Get(int id, string s)
        {
            return TELTATRO.CoreKit.StringManager.Get(typeof(LocalizedStrings), id, s);
        }

        /// <summary>
        /// This overload also passes an explicit language list to the lookup.
        /// </summary>
        public static string Get(TELTATRO.CoreKit.StringList langs, int id, string s)
        {
            return TELTATRO.CoreKit.StringManager.Get(langs, typeof(LocalizedStrings), id, s);
        }

        public static string GetSL(int id, string s)
        {
            return TELTATRO.CoreKit.StringManager.GetSL(typeof(LocalizedStrings), id, s);
        }
    }
}
