/*
 * Forwards the non-translatable resource operations to an object whose type is resolved by name
 * when the handler is built. Each call looks the target method up by name and parameter types and
 * invokes it by reflection. When the type cannot be resolved or created, every method returns a
 * fixed fallback instead of calling anything.
 */
using System;

namespace IxlaRen.AutoTranslators
{
    //This class forwards every call to an implementation type
    //that is resolved by name at run time.
    public class NonTranslatableResourceHandler
    {
        private object _implement_obj;
        public NonTranslatableResourceHandler()
        {
            // Any failure while resolving or creating the type is swallowed and leaves
            // _implement_obj null, which every method checks first.
            try
            {
                Type imp_class = Type.GetType(NamesToSetAtRunTime.g84_NonTransResHandler_Clsname);
                _implement_obj = Activator.CreateInstance(imp_class);
            }
            catch (Exception)
            {
            }
        }
        #region partial method
        public DateTime ApplyChanges(object changeSet, NonTranslatableData currentData)
        {
            if (_implement_obj == null)
            {
                // Without an implementation, the caller gets DateTime.MaxValue as the new
                // timestamp.
                return DateTime.MaxValue;
            }
            Type changeSetType = typeof(object);
            Type curntDataType = typeof(NonTranslatableData);
            // An exception thrown inside the invoked method arrives wrapped in a
            // TargetInvocationException, and the cast unboxes the returned DateTime.
            return (DateTime)_implement_obj.GetType().GetMethod(NamesToSetAtRunTime.g85_NonTransResHandler_mtd_apply, new Type[] { changeSetType, curntDataType }).Invoke(_implement_obj, new object[] { changeSet, currentData });
        }

        public object CreateDefaultResourceObject()
        {
            if (_implement_obj == null)
            {
                return null;
            }
            return _implement_obj.GetType().GetMethod(NamesToSetAtRunTime.g83_AutoTransResHandler_mtd_createdef, Type.EmptyTypes).Invoke(_implement_obj, null);
        }

        public object CreateEmptyResourceObject()
        {
            if (_implement_obj == null)
            {
                return null;
            }
            return _implement_obj.GetType().GetMethod(NamesToSetAtRunTime.g86_NonTransResHandler_mtd_createempty, Type.EmptyTypes).Invoke(_implement_obj, null);
        }

        public NonTranslatableData LoadDataContent(System.IO.TextReader stream)
        {
            if (_implement_obj == null)
            {
                return null;
            }
            Type textReadertype = typeof(System.IO.TextReader);

            // The as cast gives null when the target returns anything other than a
            // NonTranslatableData.
            return (_implement_obj.GetType().GetMethod(NamesToSetAtRunTime.g81_AutoTransResHandler_mtd_load, new Type[] { textReadertype }).Invoke(_implement_obj, new object[] { stream })) as NonTranslatableData;
        }

        public void SaveDataContent(System.IO.TextWriter stream, object data)
        {
            if (_implement_obj == null)
            {
                return;
            }
            Type textWritetype = typeof(System.IO.TextWriter);
            Type objectype = typeof(object);
            _implement_obj.GetType().GetMethod(NamesToSetAtRunTime.g82_AutoTransResHandler_mtd_save, new Type[] { textWritetype, objectype }).Invoke(_implement_obj, new object[] { stream, data });
        }
        #endregion
    }
}
