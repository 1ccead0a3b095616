// Stand-in for Anti-Cheat Toolkit's ObscuredInt and ObscuredBool (CodeStage.AntiCheat.ObscuredTypes):
// values kept XOR-ed with a key. Each value keeps the key it was made with (a serialized field), so
// values held or saved stay correct after SetNewCryptoKey; new values take the new key.
using System;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable]
    public struct ObscuredInt
    {
        private static int newKey = 0x5A17C3;

        [SerializeField] private int currentCryptoKey;
        [SerializeField] private int hiddenValue;

        private ObscuredInt(int value)
        {
            currentCryptoKey = newKey;
            hiddenValue = value ^ newKey;
        }

        public static void SetNewCryptoKey(int newCryptoKey) { newKey = newCryptoKey; }

        private int Value => hiddenValue ^ currentCryptoKey;

        public static implicit operator ObscuredInt(int value) { return new ObscuredInt(value); }

        public static implicit operator int(ObscuredInt value) { return value.Value; }

        public override string ToString() { return Value.ToString(); }
    }

    [Serializable]
    public struct ObscuredBool
    {
        private static byte newKey = 0xA5;

        [SerializeField] private byte currentCryptoKey;
        [SerializeField] private int hiddenValue;

        private ObscuredBool(bool value)
        {
            currentCryptoKey = newKey;
            hiddenValue = (value ? 1 : 0) ^ newKey;
        }

        public static void SetNewCryptoKey(byte newCryptoKey) { newKey = newCryptoKey; }

        private bool Value => (hiddenValue ^ currentCryptoKey) != 0;

        public static implicit operator ObscuredBool(bool value) { return new ObscuredBool(value); }

        public static implicit operator bool(ObscuredBool value) { return value.Value; }
    }
}
