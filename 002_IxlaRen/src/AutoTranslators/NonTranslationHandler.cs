/*
 * Wraps the non-translatable word lookup in an object created by name at run time and calls it by
 * reflection. Lookup returns null when that object could not be created.
 */
using IxlaRen.Core_Structures;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxlaRen.AutoTranslators
{
    public class NonTranslationHandler
    {
        private object _implement_obj;
        public NonTranslationHandler(NonTranslatableData nonTranslationData, string srcMajorLangCode)
        {
            try
            {
                Type imp_class = System.Type.GetType(NamesToSetAtRunTime.g87_NonTransHandler_Clsname);
                object[] args = new object[] { nonTranslationData, srcMajorLangCode };
                // Both values travel inside one object[] argument, so the target's constructor
                // must take a single object[] and read the word list first and the language code
                // second.
                _implement_obj = Activator.CreateInstance(imp_class, args: new object[] { args });
            }
            catch (Exception)
            {
            }
        }

        public List<NonTranslatableHit> Lookup(Segment input, ref List<Highlight> highLights, bool performOnOriginalView = false)
        {
            if (_implement_obj == null)
            {
                return null;
            }

            Type seg_type = typeof(Segment);
            // MakeByRefType is needed so that GetMethod matches the target's ref parameter.
            Type hr_list_type = typeof(List<Highlight>).MakeByRefType();
            Type b_type = typeof(bool);

            // Invoke writes the ref argument back into the array only, so it is copied out to the caller.
            object[] args = new object[] { input, highLights, performOnOriginalView };
            List<NonTranslatableHit> hits = (_implement_obj.GetType().GetMethod(NamesToSetAtRunTime.g76_AutoTransHdlr_mtd_lookup, new Type[] { seg_type, hr_list_type, b_type }).Invoke(_implement_obj, args)) as List<NonTranslatableHit>;
            highLights = (List<Highlight>)args[1];
            return hits;
        }

    }
}
