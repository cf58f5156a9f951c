/*
 * Wraps an auto-translation handler object that is created at run time from a type name held in
 * NamesToSetAtRunTime and reached only through reflection. Both constructors resolve that type
 * into t and build the instance into Implement_obj. Each property and method then looks up its
 * member by a name from NamesToSetAtRunTime and forwards the get, set or call. When the instance
 * could not be built, Implement_obj stays null. Every member then returns an empty default (empty
 * string, null or RegexOptions.None) or does nothing, so callers never see the creation failure
 * directly.
 */
using IxlaRen.Core_Structures;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace IxlaRen.AutoTranslators
{
    public class AutoTranslationHandler : IDisposable
    {
        /// <summary>
        /// Type resolved from NamesToSetAtRunTime.g56_AutoTransHandler_Clsname; every member reads
        /// it only after checking that Implement_obj is non-null.
        /// </summary>
        private Type t;
        /// <summary>
        /// Instance that every member forwards to; null means creation failed, and each member
        /// checks this before touching t.
        /// </summary>
        private object Implement_obj = null;

        public string StringBeingValidated
        {
            // Each access repeats the GetProperty lookup by name; the 'as' cast yields null when
            // the returned value is not a string.
            get { return (Implement_obj == null) ? string.Empty : t.GetProperty(NamesToSetAtRunTime.g79_AutoTransHdlr_prop_strvalidated).GetValue(Implement_obj) as string; }
            set { if (Implement_obj != null) t.GetProperty(NamesToSetAtRunTime.g79_AutoTransHdlr_prop_strvalidated).SetValue(Implement_obj, value); }
        }
        public ListContainer AutoTranslateList
        {
            get { return (Implement_obj == null) ? null : t.GetProperty(NamesToSetAtRunTime.g58_AutoTransData_prop_atlist).GetValue(Implement_obj) as ListContainer; }
            set { if (Implement_obj != null) t.GetProperty(NamesToSetAtRunTime.g58_AutoTransData_prop_atlist).SetValue(Implement_obj, value); }
        }
        public AutoTranslationData AutoTranslationData
        {
            get { return (Implement_obj == null) ? null : t.GetProperty(NamesToSetAtRunTime.g73_AutoTransHdlr_prop_atdata).GetValue(Implement_obj) as AutoTranslationData; }
            set { if (Implement_obj != null) t.GetProperty(NamesToSetAtRunTime.g73_AutoTransHdlr_prop_atdata).SetValue(Implement_obj, value); }
        }

        public ArrayList MetricsConverterList
        {
            get { return (Implement_obj == null) ? null : t.GetProperty(NamesToSetAtRunTime.g64_AutoTransData_prop_mtrlist).GetValue(Implement_obj) as ArrayList; }
            set { if (Implement_obj != null) t.GetProperty(NamesToSetAtRunTime.g64_AutoTransData_prop_mtrlist).SetValue(Implement_obj, value); }
        }
        public ListContainer RegexExtensionNames
        {
            get { return (Implement_obj == null) ? null: t.GetProperty(NamesToSetAtRunTime.g65_AutoTransData_prop_regext).GetValue(Implement_obj) as ListContainer; }
            set { if (Implement_obj != null) t.GetProperty(NamesToSetAtRunTime.g65_AutoTransData_prop_regext).SetValue(Implement_obj, value); }
        }

        /// <summary>
        /// Uses a direct unboxing cast instead of 'as' because RegexOptions is a value type; this
        /// property and RulePreprocesser have no setter.
        /// </summary>
        public RegexOptions RegexOptions { get { return (Implement_obj == null) ? RegexOptions.None : (RegexOptions)t.GetProperty(NamesToSetAtRunTime.g74_AutoTransHdlr_prop_regexop).GetValue(Implement_obj); } }
        public RulePreprocesser RulePreprocesser { get { return (Implement_obj == null) ? null : t.GetProperty(NamesToSetAtRunTime.g75_AutoTransHdlr_prop_ruleproc).GetValue(Implement_obj) as RulePreprocesser; } }
        public ListContainer TranslationDest
        {
            get { return (Implement_obj == null) ? null : t.GetProperty(NamesToSetAtRunTime.g67_AutoTransData_prop_transdest).GetValue(Implement_obj) as ListContainer; }
            set { if (Implement_obj != null) t.GetProperty(NamesToSetAtRunTime.g67_AutoTransData_prop_transdest).SetValue(Implement_obj, value); }
        }
        public ListContainer TranslationSource
        {
            get { return (Implement_obj == null) ? null : t.GetProperty(NamesToSetAtRunTime.g68_AutoTransData_prop_transsrc).GetValue(Implement_obj) as ListContainer; }
            set { if (Implement_obj != null) t.GetProperty(NamesToSetAtRunTime.g68_AutoTransData_prop_transsrc).SetValue(Implement_obj, value); }
        }

        /// <summary>
        /// Calls the target type's parameterless constructor. If Type.GetType finds no type,
        /// CreateInstance receives null and throws. That exception, like any thrown by the
        /// constructor, is swallowed and leaves Implement_obj null.
        /// </summary>
        public AutoTranslationHandler()
        {
            try
            {
                t = Type.GetType(NamesToSetAtRunTime.g56_AutoTransHandler_Clsname);
                Implement_obj = Activator.CreateInstance(t);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Forwards the three arguments, in this order, to a constructor of the target type that
        /// accepts them; a failure is swallowed just as in the parameterless constructor.
        /// </summary>
        public AutoTranslationHandler(AutoTranslationData autoTranslationData, bool preloadRegexs, string targetLangCode)
        {
            try
            {
                t = Type.GetType(NamesToSetAtRunTime.g56_AutoTransHandler_Clsname);
                Implement_obj = Activator.CreateInstance(t, new object[] { autoTranslationData, preloadRegexs, targetLangCode });
            }
            catch(Exception)
            {

            }
        }

        /// <summary>
        /// Without an instance this returns null and leaves highLights unchanged.
        /// </summary>
        public AutoTranslatableHit[] Lookup(Segment segment, ref List<Highlight> highLights, bool performOnOriginalView = false)
        {
            if (Implement_obj == null) return null;
            // The exact parameter types are needed for GetMethod to match, with List<Highlight>
            // made by-ref to fit the target's ref parameter; a plain List<Highlight> type would
            // not find that method.
            Type p0  = typeof(Segment);
            Type p1 = typeof(List<Highlight>).MakeByRefType();
            Type p2 = typeof(bool);
            // Invoke writes the ref argument back into the array only, so it is copied out to the caller.
            object[] args = new object[] { segment, highLights, performOnOriginalView };
            AutoTranslatableHit[] hits = t.GetMethod(NamesToSetAtRunTime.g76_AutoTransHdlr_mtd_lookup, new Type[] { p0, p1, p2 }).Invoke(Implement_obj, args) as AutoTranslatableHit[];
            highLights = (List<Highlight>)args[1];
            return hits;
        }

        /// <summary>
        /// Returns an empty string without an instance, and null if the target's result is not a
        /// string.
        /// </summary>
        public string LookupForPreview(string input)
        {
            if (Implement_obj == null) return string.Empty;
            Type p0 = typeof(string);
            return t.GetMethod(NamesToSetAtRunTime.g77_AutoTransHdlr_mtd_lookuppreview, new Type[] { p0 }).Invoke(Implement_obj, new object[] { input }) as string;
        }

        /// <summary>
        /// Finds a parameterless method by name and invokes it with no arguments.
        /// </summary>
        public void UpdateRegexList() 
        {
            if (Implement_obj == null) return;
            t.GetMethod(NamesToSetAtRunTime.g78_AutoTransHdlr_mtd_updateregex, Type.EmptyTypes).Invoke(Implement_obj, null);
        }

        /// <summary>
        /// Only the wrapped instance is disposed; t and Implement_obj are the only fields.
        /// </summary>
        public void Dispose()
        {
            if (Implement_obj == null) return;
            ((IDisposable)Implement_obj).Dispose();
        }
    }
}
