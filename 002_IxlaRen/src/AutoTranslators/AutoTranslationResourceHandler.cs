/*
 * Forwards create, load and save requests for auto-translation resources by reflection to an
 * object whose type and method names come from NamesToSetAtRunTime. The constructor creates that
 * object once; if it cannot, every method returns null or does nothing.
 */
namespace IxlaRen.AutoTranslators
{
    using System;
    using System.IO;
    using System.Xml.Serialization;
    using IxlaRen.Core_Structures;

    public class AutoTranslationResourceHandler
    {
        private object _implement_obj = null;

        public AutoTranslationResourceHandler()
        {
            try
            {
                // Type.GetType returns null for an unknown name, and Activator.CreateInstance then
                // throws; the empty catch leaves _implement_obj null.
                Type _type = Type.GetType(NamesToSetAtRunTime.g80_AutoTransResHandler_Clsname);
                _implement_obj = Activator.CreateInstance(_type);
            }
            catch (Exception) { }
        }

        public object CreateDefaultResourceObject()
        {
            if (_implement_obj == null)
                return (null);

            // Looks up a public parameterless method by name.
            return (_implement_obj.GetType().GetMethod(NamesToSetAtRunTime.g83_AutoTransResHandler_mtd_createdef, Type.EmptyTypes).Invoke(_implement_obj, null));
        }

        public AutoTranslationData LoadDataContent(TextReader stream)
        {
            if (_implement_obj == null)
                return (null);

            Type paramType = typeof(TextReader);
            // The result is cast with as, so a return value of any other type gives null.
            return (_implement_obj.GetType().GetMethod(NamesToSetAtRunTime.g81_AutoTransResHandler_mtd_load, new Type[] { paramType }).Invoke(_implement_obj, new object[] { stream }) as AutoTranslationData);
        }

        public void SaveDataContent(TextWriter stream, Object data)
        {
            if (_implement_obj == null)
                return;

            Type paramType1 = typeof(TextWriter);
            Type paramType2 = typeof(Object);

            _implement_obj.GetType().GetMethod(NamesToSetAtRunTime.g82_AutoTransResHandler_mtd_save, new Type[] { paramType1, paramType2 }).Invoke(_implement_obj, new object[] { stream, data });
        }
    }
}
