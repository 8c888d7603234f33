using System.Collections.Generic;
using Fibers;
using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

public static class ModuleEditorClasses
{
    private static string playerPrefsKey = "ModulePrefabWindowPlayerPrefs";

    private static PersistedState CreatePersistedState(List<ModuleLayer> layers, WindowModuleState windowModuleState)
    {
        var persistedState = new PersistedState();
        persistedState.layers = new List<PersistedLayer>();
        for (int i = 0; i < layers.Count; i++)
        {
            persistedState.layers.Add(layers[i].ToPersisted(i));
        }
        persistedState.state = windowModuleState;
        return persistedState;
    }

    public static void Save(List<ModuleLayer> layers, WindowModuleState windowModuleState)
    {
        var json = JsonSerializer.ObjectToHashtable(CreatePersistedState(layers, windowModuleState)).toJson();
        PlayerPrefs.SetString(playerPrefsKey, json);
        PlayerPrefs.Save();
    }

    public static WindowModuleState Load(List<ModuleLayer> layers, ModuleNode root)
    {
        if (PlayerPrefs.HasKey(playerPrefsKey))
        {
            var json = PlayerPrefs.GetString(playerPrefsKey);
            if (json != null && json.Length > 0)
            {
                var restored = JsonSerializer.HashtableToObject<PersistedState>(MiniJsonExtensions.hashtableFromJson(json));
                for (int i = 0; i < layers.Count; i++)
                {
                    var persistedLayer = restored.GetLayer(i);
                    if (persistedLayer != null)
                    {
                        layers[i].Apply(persistedLayer, root);
                    }
                }
                return restored.state;
            }
        }
        return null;
    }

}
