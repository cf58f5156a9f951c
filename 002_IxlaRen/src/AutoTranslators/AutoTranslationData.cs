/*
 * Wraps an object created at run time from a type name held in NamesToSetAtRunTime and reaches its
 * members through reflection, so callers get typed properties and methods while the real object
 * stays untyped. The constructor tries once to create that object. Each property and method then
 * looks up its member by name on the object's runtime type and forwards the get, set or call. If
 * creation failed, every member returns a default instead of throwing: getters give null, Unknown
 * or DateTime.MaxValue, and setters and methods do nothing. Members are looked up again on every
 * access, and nothing is cached between calls.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Globalization;

namespace IxlaRen.AutoTranslators
{
    public class AutoTranslationData
    {
        #region Data
        /// <summary>
        /// Target of all the forwarding. It stays null when the constructor could not find or
        /// create the runtime type, and every member tests it first.
        /// </summary>
        private object _implement_obj = null;
        public ListContainer AutoTranslateList
        {
            get
            {
                if (_implement_obj == null) { return null; }
                // The property name comes from NamesToSetAtRunTime. The as cast turns a value of
                // any type other than ListContainer into null rather than an exception.
                return _implement_obj.GetType().GetProperty(NamesToSetAtRunTime.g58_AutoTransData_prop_atlist).GetValue(_implement_obj) as ListContainer;
            }
            set
            {
                if (_implement_obj == null) { return; }
                // The value goes to SetValue untyped, so a type mismatch with the runtime property
                // shows up only as an exception here.
                _implement_obj.GetType().GetProperty(NamesToSetAtRunTime.g58_AutoTransData_prop_atlist).SetValue(_implement_obj, value);
            }
        }

        // Date, Time - patterns only
        public DefaultDateTimePatterns Current_DateTime_Patterns
        {
            // Read-only here: no setter is forwarded for the date-time patterns, the
            // regular-expression type, the two cultures or Data.
            get
            {
                if (_implement_obj == null) { return null; }
                return _implement_obj.GetType().GetProperty(NamesToSetAtRunTime.g59_AutoTransData_prop_dtpatt).GetValue(_implement_obj) as DefaultDateTimePatterns;
            }
        }

        public AutoTransRegExprTypes Current_RegExpression_Type 
        {
            get 
            {
                if (_implement_obj == null) { return AutoTransRegExprTypes.Unknown; }
                // Unlike the reference-typed getters, this direct cast needs the returned value to
                // be an AutoTransRegExprTypes value. A null or a value of another type throws
                // here.
                return (AutoTransRegExprTypes)_implement_obj.GetType().GetProperty(NamesToSetAtRunTime.g60_AutoTransData_prop_regextype).GetValue(_implement_obj);                
            }
        }

        public CultureInfo Current_Source_Culture
        {
            get
            {
                if (_implement_obj == null) { return null; }
                return _implement_obj.GetType().GetProperty(NamesToSetAtRunTime.g61_AutoTransData_prop_srcci).GetValue(_implement_obj) as CultureInfo;
            }
        }
        public CultureInfo Current_Target_Culture
        {
            get
            {
                if (_implement_obj == null) { return null; }
                return _implement_obj.GetType().GetProperty(NamesToSetAtRunTime.g62_AutoTransData_prop_tgtci).GetValue(_implement_obj) as CultureInfo;
            }
        }

        public object Data
        {
            get
            {
                if (_implement_obj == null) { return null; }
                // Returned exactly as the runtime object holds it, with no cast, so callers must
                // convert it themselves.
                return _implement_obj.GetType().GetProperty(NamesToSetAtRunTime.g63_AutoTransData_prop_data).GetValue(_implement_obj);
            }
        }

        public ArrayList MetricsConverterList
        {
            get
            {
                if (_implement_obj == null) { return null; }
                return _implement_obj.GetType().GetProperty(NamesToSetAtRunTime.g64_AutoTransData_prop_mtrlist).GetValue(_implement_obj) as ArrayList;
            }
            set
            {
                if (_implement_obj == null) { return; }
                _implement_obj.GetType().GetProperty(NamesToSetAtRunTime.g64_AutoTransData_prop_mtrlist).SetValue(_implement_obj, value);
            }
        }

        public ListContainer RegexExtensionNames
        {
            get
            {
                if (_implement_obj == null) { return null; }
                return _implement_obj.GetType().GetProperty(NamesToSetAtRunTime.g65_AutoTransData_prop_regext).GetValue(_implement_obj) as ListContainer;
            }
            set
            {
                if (_implement_obj == null) { return; }
                _implement_obj.GetType().GetProperty(NamesToSetAtRunTime.g65_AutoTransData_prop_regext).SetValue(_implement_obj, value);
            }
        }

        public DateTime Timestamp
        {
            get
            {
                // DateTime.MaxValue marks the missing object because a DateTime cannot be null.
                // The cast on the next line unboxes the value, so a null stored value throws.
                if (_implement_obj == null) { return DateTime.MaxValue; }
                return (DateTime)_implement_obj.GetType().GetProperty(NamesToSetAtRunTime.g66_AutoTransData_prop_tmstamp).GetValue(_implement_obj);
            }
            set
            {
                if (_implement_obj == null) { return; }
                _implement_obj.GetType().GetProperty(NamesToSetAtRunTime.g66_AutoTransData_prop_tmstamp).SetValue(_implement_obj, value);
            }
        }

        public ListContainer TranslationDest
        {
            get
            {
                if (_implement_obj == null) { return null; }
                return _implement_obj.GetType().GetProperty(NamesToSetAtRunTime.g67_AutoTransData_prop_transdest).GetValue(_implement_obj) as ListContainer;
            }
            set
            {
                if (_implement_obj == null) { return; }
                _implement_obj.GetType().GetProperty(NamesToSetAtRunTime.g67_AutoTransData_prop_transdest).SetValue(_implement_obj, value);
            }
        }

        public ListContainer TranslationSource
        {
            get
            {
                if (_implement_obj == null) { return null; }
                return _implement_obj.GetType().GetProperty(NamesToSetAtRunTime.g68_AutoTransData_prop_transsrc).GetValue(_implement_obj) as ListContainer;
            }
            set
            {
                if (_implement_obj == null) { return; }
                _implement_obj.GetType().GetProperty(NamesToSetAtRunTime.g68_AutoTransData_prop_transsrc).SetValue(_implement_obj, value);
            
            }
        }
        #endregion
        public AutoTranslationData()
        {
            // Any failure, such as a type that is not found or a constructor that throws, is
            // swallowed. This leaves _implement_obj null, so the wrapper can still be used but
            // does nothing.
            try
            {
                // Type.GetType returns null when the name does not resolve, and CreateInstance
                // then throws, which the catch below absorbs.
                System.Type implType = System.Type.GetType(NamesToSetAtRunTime.g57_AutoTransData_Clsname);
                this._implement_obj = Activator.CreateInstance(implType);
            }
            catch (Exception)
            { }
        }
        public void CreateDefaultData(LanguagePair languagePair)
        {
            if (_implement_obj == null) { return; }
            // GetMethod with a parameter type array picks the overload that takes exactly one
            // LanguagePair. The argument array given to Invoke must match it in order.
            System.Type type0 = typeof(LanguagePair); System.Type[] paramTypes = new Type[] { type0 };
            _implement_obj.GetType().GetMethod(NamesToSetAtRunTime.g69_AutoTransData_mtd_creatdefdata, paramTypes).Invoke(_implement_obj, new object[] { languagePair });
        }
        public void CreateTestData()
        {
            if (_implement_obj == null) { return; }
            // Type.EmptyTypes selects the parameterless overload, and null is passed as its
            // argument list.
            _implement_obj.GetType().GetMethod(NamesToSetAtRunTime.g70_AutoTransData_mtd_createtestdata, System.Type.EmptyTypes).Invoke(_implement_obj, null);        
        }
        public void LoadDefaultDateTimeData(CultureInfo cisrc, CultureInfo citgt, DefaultDateTimePatterns UserSpecifiedDefaultTargetPatterns, bool loadDatePatterns, bool loadTimePatterns)
        {
            if (_implement_obj == null) { return; }
            System.Type type0 = typeof(CultureInfo); System.Type type1 = typeof(CultureInfo); System.Type type2 = typeof(DefaultDateTimePatterns); System.Type type3 = typeof(bool);
            // type3 appears twice because the target takes two bool flags after the patterns. For
            // example, loadDatePatterns true and loadTimePatterns false are passed in that order
            // as the fourth and fifth arguments.
            System.Type[] paramTypes = new Type[] { type0, type1, type2, type3, type3 };
            _implement_obj.GetType().GetMethod(NamesToSetAtRunTime.g71_AutoTransData_mtd_loaddefdata, paramTypes).Invoke(_implement_obj, new object[] { cisrc, citgt, UserSpecifiedDefaultTargetPatterns, loadDatePatterns, loadTimePatterns });
        }
        public void LoadDefaultMetricConversionData(CultureInfo cisrc, CultureInfo citgt)
        {
            if (_implement_obj == null) { return; }
            System.Type type0 = typeof(CultureInfo); System.Type type1 = typeof(CultureInfo);
            System.Type[] paramTypes = new Type[] { type0, type1 };
            // Uses the same lookup as LoadDefaultDateTimeData, with a source and a target
            // CultureInfo. An exception thrown inside the invoked method reaches the caller
            // wrapped in a TargetInvocationException.
            _implement_obj.GetType().GetMethod(NamesToSetAtRunTime.g72_AutoTransData_mtd_loaddefmtrcdata, paramTypes).Invoke(_implement_obj, new object[] { cisrc, citgt });
        }
    }
}
