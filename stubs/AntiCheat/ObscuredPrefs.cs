// Stand-in for Anti-Cheat Toolkit's ObscuredPrefs (CodeStage.AntiCheat.ObscuredTypes): PlayerPrefs
// with keys and values obscured. The obscuring uses a fixed internal scheme, so data written under
// one CryptoKey (callers set the day's date) stays readable under any later one.
using System;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    public static class ObscuredPrefs
    {
        private static readonly byte[] scheme = Encoding.UTF8.GetBytes("stand-in obscured prefs");

        /// <summary>Kept as a settable value only; the stored data does not depend on it.</summary>
        public static string CryptoKey { get; set; } = "";

        private static byte[] Xor(byte[] bytes)
        {
            for (int i = 0; i < bytes.Length; i++) bytes[i] ^= scheme[i % scheme.Length];
            return bytes;
        }

        private static string Obscure(string text) { return Convert.ToBase64String(Xor(Encoding.UTF8.GetBytes(text))); }

        private static string Reveal(string text) { return Encoding.UTF8.GetString(Xor(Convert.FromBase64String(text))); }

        public static void SetString(string key, string value) { PlayerPrefs.SetString(Obscure(key), Obscure(value)); }

        public static string GetString(string key)
        {
            return HasKey(key) ? Reveal(PlayerPrefs.GetString(Obscure(key))) : "";
        }

        public static void SetInt(string key, int value) { SetString(key, value.ToString(CultureInfo.InvariantCulture)); }

        public static int GetInt(string key)
        {
            return HasKey(key) ? int.Parse(GetString(key), CultureInfo.InvariantCulture) : 0;
        }

        public static void SetFloat(string key, float value) { SetString(key, value.ToString("R", CultureInfo.InvariantCulture)); }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return HasKey(key) ? float.Parse(GetString(key), CultureInfo.InvariantCulture) : defaultValue;
        }

        public static bool HasKey(string key) { return PlayerPrefs.HasKey(Obscure(key)); }

        public static void DeleteKey(string key) { PlayerPrefs.DeleteKey(Obscure(key)); }

        /// <summary>As the toolkit's: clears all PlayerPrefs.</summary>
        public static void DeleteAll() { PlayerPrefs.DeleteAll(); }
    }
}
