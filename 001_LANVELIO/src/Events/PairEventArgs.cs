/*
 * Carries a key and a value as event data; both are set once through the constructor and can only
 * be read from outside.
 */
using System;

namespace Events
{
    internal class PairEventArgs : EventArgs
    {
        private string _key;
        private string _value;

        public string Key
        {
            get => _key;
            private set => _key = value;
        }

        public string Value
        {
            get => _value;
            private set => _value = value;
        }

        public PairEventArgs(string key, string value)
        {
            Key = key;
            Value = value;
        }
    }
}
