using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using I2.Loc;

/// <summary>
/// Class name differs from the file name.
/// </summary>
public class LocalizationSettings : MonoBehaviour
{
    public string SettingFileName = "CurrentLanguage";
    // Use this for initialization
    void Awake()
    {
        // A saved language code wins; the streaming assets file is read only when none was stored.
        if (UnityEngine.PlayerPrefs.HasKey("CurrentLanguageCode")) //set language from the last used language first
        {
            I2.Loc.LocalizationManager.CurrentLanguageCode = UnityEngine.PlayerPrefs.GetString("CurrentLanguageCode");
        }
        else //else, get the current local language
        {
            string aPath = "file://" + System.IO.Path.Combine(Application.streamingAssetsPath, SettingFileName);
            StartCoroutine(SetLanguage(aPath));
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    IEnumerator SetLanguage(string aPath)
    {
        WWW aRequest = new WWW(aPath);
        yield return aRequest;
        // Only the first two characters of the file are used as the language code, so the file
        // must start with one and hold at least two characters.
        string aLangCode = aRequest.text.Substring(0, 2);
        I2.Loc.LocalizationManager.CurrentLanguageCode = aLangCode;
    }
}
