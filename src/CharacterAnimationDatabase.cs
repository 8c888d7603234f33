/*
 * Maps a database type to the resource paths of its menu and game AnimationDatabase assets. It
 * loads them through Resources and attaches their clips to an Animation. The menu database follows
 * the chosen type; the game database is loaded on demand for the current type and later unloaded
 * together with its clips. Name lookups search the menu database first, then the game database.
 */
using UnityEngine;

public class CharacterAnimationDatabase:MonoBehaviour {
  [System.Serializable]
  public class DatabaseReference {
    public string databaseType;
    public string MenuDatabase;
    public string GameDatabase;
  }

  public DatabaseReference[] databases;

  private AnimationDatabase menuAnimationDatabase;

  private AnimationDatabase gameAnimationDatabase;

  private string currentDatabaseType;

  /// <summary>
  /// An unknown type falls back to the first entry, so the array needs at least one entry.
  /// </summary>
  private DatabaseReference FindDatabase(string databaseType) {
    for (int i = 0; i < databases.Length; i++) {
      if (databases[i].databaseType == databaseType) {
        return databases[i];
      }
    }

    return databases[0];
  }

  public AnimationDatabase MenuAnimationDatabase {
    get { return menuAnimationDatabase; }
  }

  public AnimationDatabase GameAnimationDatabase {
    get { return gameAnimationDatabase; }
  }
  
  public void Initialize() {
    // Only the references are cleared; nothing is detached or unloaded here.
    menuAnimationDatabase = null;
    gameAnimationDatabase = null;
    currentDatabaseType = null;
  }
  
  public void LoadGameAnimationDatabase() {
    // Uses the type from the last menu load; if that is null, FindDatabase falls back to the first
    // entry.
    gameAnimationDatabase = Resources.Load<AnimationDatabase>(FindDatabase(currentDatabaseType).GameDatabase);
  }

  public void LoadGameAnimationDatabaseAndAttachToAnimation(Animation animation) {
    LoadGameAnimationDatabase();
    gameAnimationDatabase.AttachToAnimation(animation);
  }

  public void UnloadGameAnimationDatabaseAndDetachFromAnimation(Animation animation) {
    // Detaches before unloading so the Animation stops referring to the clips being freed.
    gameAnimationDatabase.DetachFromAnimation(animation);
    foreach (var entry in gameAnimationDatabase.animations) {
      Resources.UnloadAsset(entry.clip);
    }
    gameAnimationDatabase = null;
  }

  public void LoadAndAttachMenuAnimations(string databaseType, Animation animation, bool force = false) {
    // Returns early when the type is unchanged, unless forced; otherwise the old menu clips are
    // detached and unloaded first.
    if (currentDatabaseType == databaseType && !force) return;

    currentDatabaseType = databaseType;

    if (menuAnimationDatabase != null) {
      menuAnimationDatabase.DetachFromAnimation(animation);

      foreach (var entry in menuAnimationDatabase.animations) {
        Resources.UnloadAsset(entry.clip);
      }

      menuAnimationDatabase = null;
    }

    var database = FindDatabase(currentDatabaseType);
    menuAnimationDatabase = Resources.Load<AnimationDatabase>(database.MenuDatabase);

    menuAnimationDatabase.AttachToAnimation(animation);
  }

  public AnimationDatabase.AnimationEntry GetAnimation(string name) {
    AnimationDatabase.AnimationEntry animation = menuAnimationDatabase.GetAnimation(name);
    // The menu database must be loaded; the game database is searched only when the name is
    // missing from the menu.
    if ( animation == null && gameAnimationDatabase != null) {
      animation = gameAnimationDatabase.GetAnimation(name);
    }

    return animation;
  }

  public float GetDuration(string name) {
    return GetAnimation( name ).clip.length;
  }
}
