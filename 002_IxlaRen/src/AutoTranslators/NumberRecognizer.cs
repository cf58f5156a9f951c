/*
 * Wraps an implementation object created by reflection from a type name held in
 * NamesToSetAtRunTime. It forwards the target number settings and segment lookups to that object,
 * using property and method names from the same class. When the object could not be created, every
 * member returns null or does nothing.
 */
using System;

namespace IxlaRen.AutoTranslators
{
    public class NumberRecognizer
    {
        private object _implement_obj;
        public ImmersiveNumberSettings TargetNumberSettings
        {
            get
            {
                if(_implement_obj == null) {
                    return null;
                }

                // The as cast yields null when the reflected property value is not an
                // ImmersiveNumberSettings.
                return _implement_obj.GetType().GetProperty(NamesToSetAtRunTime.g89_NumRcg_prop_tgtNumSettings).GetValue(_implement_obj) as ImmersiveNumberSettings;
            }
            set
            {
                // Without an implementation object the assigned value is discarded.
                if (_implement_obj == null) {
                    return;
                }

                _implement_obj.GetType().GetProperty(NamesToSetAtRunTime.g89_NumRcg_prop_tgtNumSettings).SetValue(_implement_obj,value);
            }
        }

        public NumberRecognizer(ImmersiveNumberSettings sourceNumberSettings, ImmersiveNumberSettings targetNumberSettings)
        {
            // Any exception is swallowed and leaves _implement_obj null. One example is
            // Activator.CreateInstance throwing because Type.GetType returned null for an unknown
            // name. Every other member checks for that null.
            try {
                Type type = Type.GetType(NamesToSetAtRunTime.g88_NumRcg_Clsname);
                _implement_obj = Activator.CreateInstance(type,sourceNumberSettings,targetNumberSettings);
            } catch(Exception) { }
        }

        public NumberHit[] Lookup(Segment lookupSegment,bool performOnOriginalView = false)
        {
            if(_implement_obj == null) {
                return null;
            }

            // The method is resolved by the exact parameter types (Segment, bool). The result is
            // cast to NumberHit[], which gives null for any other return value.
            Type type1 = typeof(Segment);
            Type type2 = typeof(bool);
            return _implement_obj.GetType().GetMethod(NamesToSetAtRunTime.g76_AutoTransHdlr_mtd_lookup,new Type[]{type1,type2}).Invoke(_implement_obj,new object[]{lookupSegment,performOnOriginalView}) as NumberHit[];
        }
    }
}
