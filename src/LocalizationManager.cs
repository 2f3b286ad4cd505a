using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class LocalizationManager : MonoBehaviour {
    public static LocalizationManager instance;
    public string fileName = "EN_LocalizationFile.json";
    private Dictionary<string, string> _localizedText;

    // The first copy stays across scenes; a later scene's copy removes itself.
    private void Awake() {
        if (instance == null) {
            instance = this;
            DontDestroyOnLoad(this.gameObject);
        } else if (instance != this) {
            Destroy(this.gameObject);
            return;
        }
        this.LoadLocalizedText();
    }

    //Read the texts of fileName from StreamingAssets
    public void LoadLocalizedText() {
        this._localizedText = new Dictionary<string, string>();
        string json = File.ReadAllText(Path.Combine(Application.streamingAssetsPath, this.fileName));
        foreach (LocalizationItem item in JsonUtility.FromJson<LocalizationData>(json).items) {
            this._localizedText[item.key] = item.value;
        }
    }

    //The text of a key, or the key itself when the file has none
    public string GetLocalizedValue(string key) {
        return this._localizedText.TryGetValue(key, out string value) ? value : key;
    }
}

[Serializable]
public class LocalizationData {
    public LocalizationItem[] items;
}

[Serializable]
public class LocalizationItem {
    public string key;
    public string value;
}
