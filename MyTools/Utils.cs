/*
 * Static helpers shared across the mod: a millisecond Unix timestamp, in-game message display,
 * reflection access to instance members by name, and Base64 conversion of bytes, UTF-8 strings and
 * files. ModuleName, when set to a non-empty value, is what ConfigLoader uses as the config folder
 * name.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using TaleWorlds.Core;
using TaleWorlds.Library;

namespace MyTools
{
    public class Utils
    {
        public static string ModuleName = "";
        public static string ProtCode = "";
        public static string HarmonyId = "mod.bannerlord.peanut";
        public static double GetTimeStamp()
        {
            // Milliseconds since the Unix epoch in UTC, rounded to a whole number by
            // Convert.ToInt64 and returned as a double.
            TimeSpan ts = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
            return Convert.ToInt64(ts.TotalMilliseconds);
        }
        public static void DisplayMessage(string msg)
        {
            InformationManager.DisplayMessage(new InformationMessage(msg));
        }
        public static T InvokeMethod<T>(object instance, string method, object[] parameters)
        {
            // Searches public and non-public instance members of the runtime type; an unknown name
            // makes GetMethod return null, so Invoke then throws NullReferenceException.
            MethodInfo methodInfo = instance.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
            return (T)methodInfo.Invoke(instance, parameters);
        }
        public static T InvokeField<T>(object instance, string field)
        {
            // Same lookup rules as InvokeMethod; the value is cast to T, so a mismatched type
            // throws InvalidCastException.
            FieldInfo fieldInfo = instance.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
            return (T)fieldInfo.GetValue(instance);
        }
        public static byte[] Base64ToBytes(string str)
        {
            return Convert.FromBase64String(str);
        }
        public static string Base64ToString(string str)
        {
            // Expects Base64 text of UTF-8 bytes; invalid Base64 throws FormatException.
            return Encoding.UTF8.GetString(Base64ToBytes(str));
        }
        public static string BytesToBase64(byte[] bytes)
        {
            return Convert.ToBase64String(bytes);
        }
        public static string StringToBase64(string str)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(str));
        }
        public static string FileToBase64(string filePath)
        {
            return BytesToBase64(File.ReadAllBytes(filePath));
        }
    }
}
