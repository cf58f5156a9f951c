/*
 * Keeps a table of named regular expressions in an XML file under the user's application-data
 * folder, and expands references to them inside patterns. MyRegularExpressions.Load reads and
 * caches the table, and Save writes a table back to the same path. RegularExprNamedEntityMapper
 * calls Load and replaces each #name# token with the stored expression of that name.
 * CollectReplacementExprs builds the replacement tokens offered for a pattern from its named
 * groups, followed by a fixed default set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using IxlaRen.UI;
using IxlaRen.UI.MiscLists;
using IxlaRen.Properties;

namespace IxlaRen.AutoTranslators
{
    public class MyRegularExpressions
    {
        #region MyRegex Members

        /// <summary>
        /// Process-wide cache, set only once a file has been read.
        /// </summary>
        private static CommonExpsDataTable _myregularexpressions = null;

        /// <summary>
        /// Set by Load to the file's full path once Load gets past its cache check, and empty
        /// before that. Save builds the same path itself and does not read this field.
        /// </summary>
        public static string CommonRegExprFilePath = String.Empty;

        #endregion

        /// <summary>
        /// Creates the folder if needed. A missing file yields a fresh empty table on each call,
        /// and nothing is cached. A read error is shown as Save shows its errors and yields a fresh
        /// empty table; the table is cached only once it has been read, so a later call reads the
        /// file again.
        /// </summary>
        public static CommonExpsDataTable Load()
        {
            if (_myregularexpressions != null)
                return _myregularexpressions;

            string appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            string myAppFolder = Path.Combine(appDataFolder, ATSettingsControl.gGCTFolderName);

            if (!Directory.Exists(myAppFolder))
                Directory.CreateDirectory(myAppFolder);

            // The folder variable is reused from here on to hold the file's path.
            CommonRegExprFilePath = appDataFolder = Path.Combine(myAppFolder, ATSettingsControl.gMyRegularExpressionsFileName);

            try
            {
                if (File.Exists(appDataFolder))
                {
                    CommonExpsDataTable table = new CommonExpsDataTable();
                    table.ReadXml(appDataFolder);

                    return _myregularexpressions = table;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Resources.str_name_error, MessageBoxButtons.OK);
            }

            return new CommonExpsDataTable();
        }

        /// <summary>
        /// Writes exprs to the same file Load reads, but does not replace the cached table; if
        /// exprs is a different instance, Load keeps returning the table it cached earlier. A write
        /// error is shown in a message box and gives false. The folder is created outside the try,
        /// so errors there propagate.
        /// </summary>
        public static bool Save(CommonExpsDataTable exprs)
        {
            string appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            string myAppFolder = Path.Combine(appDataFolder, ATSettingsControl.gGCTFolderName);

            if (!Directory.Exists(myAppFolder))
                Directory.CreateDirectory(myAppFolder);

            appDataFolder = Path.Combine(myAppFolder, ATSettingsControl.gMyRegularExpressionsFileName);

            try
            {
                exprs.WriteXml(appDataFolder);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Resources.str_name_error, MessageBoxButtons.OK);
                return false;
            }

            return true;
        }
    }

    public class RegularExprNamedEntityMapper
    {
        public RegularExprNamedEntityMapper(string regexprWithNamedEntity)
        {
            // Finds #…# tokens lazily, so "#a#b#c#" yields "#a#" and "#c#" and leaves b as text. A
            // # right after "(?" cannot open a token, which keeps the # of an inline (?#...)
            // comment out.
            MatchCollection mcollection = Regex.Matches(regexprWithNamedEntity, @"((?<!\(\?)#(.*?)#)");


            string result = string.Empty;

            int iPos = 0;
            string key = string.Empty;
            string replacingExpr = string.Empty;
            CommonExpsDataTable myexprsTable = MyRegularExpressions.Load();

            foreach (Match m in mcollection)
            {
                // Copies the literal text between the previous token and this one.
                result += regexprWithNamedEntity.Substring(iPos, m.Index - iPos);


                iPos = m.Index + m.Length;

                key = m.Value.Substring(1, m.Length - 2);
                replacingExpr = string.Empty;

                foreach (CommonExpsRow row in myexprsTable)
                {
                    // The first row with an equal name wins; the == comparison is ordinal and
                    // case-sensitive.
                    if (row.ExpName == key)
                    {
                        replacingExpr = row.ExpValue;
                        break;
                    }
                }

                // An unknown name, or a stored value that is empty, keeps the token as written.
                // "\d+#year#" stays unchanged when no row is named year, and becomes "\d+\d{4}"
                // when such a row holds \d{4}.
                if (string.IsNullOrEmpty(replacingExpr))
                    result += m.Value;
                else
                    result += replacingExpr;
            }

            if (iPos < regexprWithNamedEntity.Length)
                result += regexprWithNamedEntity.Substring(iPos);

            RealExpression = result;
        }

        public string RealExpression { get; private set; }

        /// <summary>
        /// .NET substitution tokens for group 1, a named group, a literal $, the whole match and
        /// the last captured group, each with a resource caption. CollectReplacementExprs returns
        /// this same array instance, so changing its items changes every later result.
        /// </summary>
        public static RegexItem[] gDefaultReplacementExprs =
        {
            new RegexItem(Resources.str_regex_itm24, "$1"),
            new RegexItem(Resources.str_regex_itm25, "${pet}"),
            new RegexItem(Resources.str_regex_itm26, "$$"),
            new RegexItem(Resources.str_regex_itm27, "$&"),
            new RegexItem(Resources.str_regex_itm28, "$+")
        };

        public static RegexItem[] CollectReplacementExprs(string regexpr)
        {
            // An empty pattern, or one without named groups, gets the shared default array itself.
            if (string.IsNullOrEmpty(regexpr))
                return gDefaultReplacementExprs;

            // Captures the text between "(?<" and the next ">", the name in (?<name>…) syntax.
            // Each distinct name becomes one ${name} item, in order of first use, placed before
            // the defaults: "(?<y>\d+)-(?<y>\d+)" gives ${y} followed by the five defaults.
            string patternFindNamedEntities = @"(?<=\(\?\<)(.+?)(?=\>)";

            MatchCollection matchesOfNamedEntities = Regex.Matches(regexpr, patternFindNamedEntities);

            List<String> existingNEandTheirInverses = new List<String>();
            List<RegexItem> resultingExprs = new List<RegexItem>();

            if (matchesOfNamedEntities != null && matchesOfNamedEntities.Count > 0)
            {
                foreach (Match match in matchesOfNamedEntities)
                {
                    if (!existingNEandTheirInverses.Contains(match.Value))
                    {
                        var inverse = "${" + match.Value + "}";
                        resultingExprs.Add(new RegexItem(inverse, inverse));
                        existingNEandTheirInverses.Add(match.Value);
                    }
                }
            }
            else
            {
                return gDefaultReplacementExprs;
            }

            resultingExprs.AddRange(gDefaultReplacementExprs);

            return resultingExprs.ToArray();
        }
    }
}
