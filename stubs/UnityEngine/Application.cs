// Stand-in for Unity's Application, PlayerPrefs (a JSON file under persistentDataPath), Resources and TextAsset
// (files under Assets/Resources of the working directory), JsonUtility (System.Text.Json over public fields, enums as
// numbers, null strings and arrays written empty) and WWW (file:// addresses only; there is no network).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>The environment variable that points the persistent data folder elsewhere (tests keep theirs apart).</summary>
        public const string PersistentDataVariable = "UNITY_PERSISTENT_DATA_PATH";

        public static string persistentDataPath
        {
            get
            {
                string lPath = Environment.GetEnvironmentVariable(PersistentDataVariable);
                if (string.IsNullOrEmpty(lPath)) { lPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "unity-player"); }
                Directory.CreateDirectory(lPath);
                return lPath;
            }
        }
        public static string dataPath { get { return Path.Combine(Directory.GetCurrentDirectory(), "Assets"); } }
        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
        /// <summary>
        /// The values are fixed here, unlike Unity, where isPlaying is false while the editor is
        /// not in play mode and isMobilePlatform is true on phones and tablets.
        /// </summary>
        public static bool isMobilePlatform { get { return false; } }
        public static bool isPlaying { get { return true; } }

        /// <summary>
        /// Unity closes the player here; this stub only sets Engine.QuitRequested and returns, so
        /// code after the call keeps running.
        /// </summary>
        public static void Quit() { Engine.QuitRequested = true; }
        /// <summary>There is no browser: the address is printed.</summary>
        public static void OpenURL(string pUrl) { Console.WriteLine("OpenURL: " + pUrl); }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> sValues;
        static string sFile;

        static Dictionary<string, JsonElement> Values
        {
            get
            {
                string lFile = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (sValues == null || sFile != lFile)
                {
                    sFile = lFile;
                    sValues = File.Exists(lFile) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(lFile)) : new Dictionary<string, JsonElement>();
                }
                return sValues;
            }
        }

        static void Set(string pKey, object pValue)
        {
            Values[pKey] = JsonSerializer.SerializeToElement(pValue);
            Save();
        }

        public static bool HasKey(string pKey) { return Values.ContainsKey(pKey); }
        public static void DeleteKey(string pKey) { if (Values.Remove(pKey)) { Save(); } }
        public static void DeleteAll() { Values.Clear(); Save(); }
        public static void SetInt(string pKey, int pValue) { Set(pKey, pValue); }
        public static void SetFloat(string pKey, float pValue) { Set(pKey, pValue); }
        public static void SetString(string pKey, string pValue) { Set(pKey, pValue); }
        public static int GetInt(string pKey, int pDefault = 0)
        {
            return Values.TryGetValue(pKey, out JsonElement v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out int i) ? i : pDefault;
        }
        public static float GetFloat(string pKey, float pDefault = 0f)
        {
            return Values.TryGetValue(pKey, out JsonElement v) && v.ValueKind == JsonValueKind.Number ? v.GetSingle() : pDefault;
        }
        public static string GetString(string pKey, string pDefault = "")
        {
            return Values.TryGetValue(pKey, out JsonElement v) && v.ValueKind == JsonValueKind.String ? v.GetString() : pDefault;
        }
        /// <summary>Values are written as they are set; Save writes them again.</summary>
        public static void Save()
        {
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"), JsonSerializer.Serialize(Values));
        }
        internal static void ResetAll() { sValues = null; }
    }

    public class TextAsset : Object
    {
        readonly string mText;
        public TextAsset(string pText) { mText = pText; }
        public string text { get { return mText; } }
        public byte[] bytes { get { return System.Text.Encoding.UTF8.GetBytes(mText); } }
    }

    public static class Resources
    {
        /// <summary>
        /// Unity's Resources.Load also loads textures, prefabs, audio and other assets. Here only a
        /// text file with one of these extensions is found, and any other path gives null.
        /// </summary>
        static readonly string[] sTextExtensions = { ".json", ".txt", ".bytes", ".xml", ".csv" };

        /// <summary>A text asset from Assets/Resources/&lt;path&gt;.* under the working directory, or null.</summary>
        public static Object Load(string pPath)
        {
            string lBase = Path.Combine(Application.dataPath, "Resources", pPath);
            foreach (string lExt in sTextExtensions)
            {
                if (File.Exists(lBase + lExt)) { return new TextAsset(File.ReadAllText(lBase + lExt)) { name = Path.GetFileName(pPath) }; }
            }
            return null;
        }
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions sOptions = MakeOptions(false);
        static readonly JsonSerializerOptions sPretty = MakeOptions(true);

        static JsonSerializerOptions MakeOptions(bool pIndented)
        {
            DefaultJsonTypeInfoResolver lResolver = new DefaultJsonTypeInfoResolver();
            lResolver.Modifiers.Add(OnlySerializedFields);
            return new JsonSerializerOptions
            {
                IncludeFields = true,
                WriteIndented = pIndented,
                NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals | JsonNumberHandling.AllowReadingFromString,
                TypeInfoResolver = lResolver,
            };
        }

        /// <summary>As Unity's serializer: public instance fields only, no properties, no engine objects or dictionaries.</summary>
        static void OnlySerializedFields(JsonTypeInfo pInfo)
        {
            if (pInfo.Kind != JsonTypeInfoKind.Object) { return; }
            Type lType = pInfo.Type;
            if (lType.IsClass && lType.GetConstructor(Type.EmptyTypes) == null)
            {
                pInfo.CreateObject = () => lType.GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, Type.EmptyTypes, null) is ConstructorInfo c
                    ? c.Invoke(null) : RuntimeHelpers.GetUninitializedObject(lType);
            }
            for (int i = pInfo.Properties.Count - 1; i >= 0; i--)
            {
                JsonPropertyInfo p = pInfo.Properties[i];
                FieldInfo f = p.AttributeProvider as FieldInfo;
                bool lDrop = f == null || f.IsStatic || f.IsNotSerialized || typeof(Object).IsAssignableFrom(f.FieldType) || typeof(Delegate).IsAssignableFrom(f.FieldType)
                    || (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(Dictionary<,>));
                if (lDrop) { pInfo.Properties.RemoveAt(i); continue; }
                if (p.PropertyType == typeof(string))
                {
                    Func<object, object> lGet = p.Get;
                    p.Get = o => lGet(o) ?? "";
                }
                else if (p.PropertyType.IsArray || (p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(List<>)))
                {
                    Func<object, object> lGet = p.Get;
                    Type lListType = p.PropertyType;
                    p.Get = o => lGet(o) ?? (lListType.IsArray ? Array.CreateInstance(lListType.GetElementType(), 0) : Activator.CreateInstance(lListType));
                }
            }
        }

        public static string ToJson(object pObj) { return ToJson(pObj, false); }
        public static string ToJson(object pObj, bool pPrettyPrint)
        {
            if (pObj == null) { return ""; }
            return JsonSerializer.Serialize(pObj, pObj.GetType(), pPrettyPrint ? sPretty : sOptions);
        }
        public static T FromJson<T>(string pJson)
        {
            if (string.IsNullOrEmpty(pJson)) { return default(T); }
            return JsonSerializer.Deserialize<T>(pJson, sOptions);
        }
    }

    public class WWW : IEnumerator
    {
        readonly string mUrl;
        readonly byte[] mBytes;
        public WWW(string pUrl)
        {
            mUrl = pUrl;
            if (pUrl.StartsWith("file://"))
            {
                string lPath = pUrl.Substring("file://".Length);
                if (File.Exists(lPath)) { mBytes = File.ReadAllBytes(lPath); }
                else { error = "Cannot open file " + lPath; }
            }
            else
            {
                error = "Cannot connect to destination host (there is no network)";
            }
        }
        public string url { get { return mUrl; } }
        public string error { get; private set; }
        /// <summary>
        /// Unity's WWW loads in the background and reports progress. Here the file is read in the
        /// constructor, so isDone and progress are fixed, and MoveNext returns false at once.
        /// </summary>
        public bool isDone { get { return true; } }
        public float progress { get { return 1f; } }
        public byte[] bytes { get { return mBytes ?? new byte[0]; } }
        public string text { get { return mBytes == null ? "" : System.Text.Encoding.UTF8.GetString(mBytes); } }
        /// <summary>A blank texture of the image's size (PNG header), or null when the file could not be read.</summary>
        public Texture2D texture
        {
            get
            {
                if (mBytes == null) { return null; }
                // Unity decodes the image data; this stub only reads the width and height from a
                // PNG header, and any other file gives a blank 64 by 64 texture.
                int w = 64, h = 64;
                if (mBytes.Length > 24 && mBytes[1] == 'P' && mBytes[2] == 'N' && mBytes[3] == 'G')
                {
                    w = (mBytes[16] << 24) | (mBytes[17] << 16) | (mBytes[18] << 8) | mBytes[19];
                    h = (mBytes[20] << 24) | (mBytes[21] << 16) | (mBytes[22] << 8) | mBytes[23];
                }
                return new Texture2D(w, h) { name = Path.GetFileNameWithoutExtension(mUrl) };
            }
        }
        public object Current { get { return null; } }
        public bool MoveNext() { return false; }
        public void Reset() { }
    }
}
