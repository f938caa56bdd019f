/*
 * Keeps every local player's saved data in encrypted text files under the profiles directory: one
 * shared info file lists the players, the selected id and an id counter, and each player has a
 * profile file plus per-level data files. The typed getters and setters work on the selected
 * player's profile in memory under lock(this), and none of them writes to disk; SaveProfile and
 * the level-data methods do the writing. Startup runs LoadUserProfilesInfo (or
 * CreateUserProfilesInfo) to fill the player list, then SetCurrentUser to pick a player and load
 * their file. Timed entries live in a separate registry and are folded into the profile's
 * "TimedData" array only on an immediate save.
 */
using System;
using System.IO;
using System.Text;
using ni.serialization;
using ni.utils.str;
using Animation2;
using Collections;
using Events;

namespace App
{
  public class UserProfileManager
  {
    /// <summary>
    /// Key of the completion total kept on each player's entry in the info file's users list, not
    /// in the player's own profile.
    /// </summary>
    public static readonly Str str_profileCompletionPercent = Str.create("profileCompletionPercent");
    /// <summary>
    /// Root object of UserProfilesInfo.txt, holding the "users" array, "currentPlayerId" and
    /// "idGenerator"; the load and create methods replace it outright, so it is not readonly.
    /// </summary>
    private JsonSerializer myUserProfilesInfo = new JsonSerializer();
    /// <summary>
    /// The same instance is refilled by unSerialize on load and on reset rather than replaced.
    /// </summary>
    private readonly JsonSerializer myCurrentUserProfile = new JsonSerializer();
    /// <summary>
    /// Timed entries of the selected player keyed by Str; rebuilt from "TimedData" on load and
    /// written back into it on each immediate save.
    /// </summary>
    private readonly KeyedRegistry<Str, ProfileValue> myCurrentTimedData = new KeyedRegistry<Str, ProfileValue>(false, "");
    /// <summary>
    /// Next numeric suffix to try for a new "profileN" id; restored from "idGenerator" and kept one
    /// past the last id handed out.
    /// </summary>
    private int myId = 0;
    /// <summary>
    /// The "users" array inside myUserProfilesInfo, one object per player with "id", "name" and
    /// possibly the completion total; null until info is loaded or created, and most index-based
    /// methods assume it is set.
    /// </summary>
    private JsonSerializer.Array myUsers;
    /// <summary>
    /// Id of the player whose profile is in memory; only SetCurrentUser sets it, so after
    /// LoadUserProfilesInfo it stays null and profile saves are skipped until a player is selected.
    /// </summary>
    private string myCurrentPlayerId = null;
    /// <summary>
    /// When true, SaveProfile returns at once, before even firing its event.
    /// </summary>
    private bool isSaveBlocked;
    /// <summary>
    /// Encrypts every file this class writes and decrypts every file it reads.
    /// </summary>
    private readonly Crypter mySimpleCoder = new Crypter();

    public void RemoveProfileValue(string key)
    {
      lock (this)
      {
        myCurrentUserProfile.remove(key);
      }
    }

    public void SetInt(string key, int value)
    {
      lock (this)
      {
        myCurrentUserProfile.add(key, value);
      }
    }

    public void IncrementInt(string key, int delta)
    {
      lock (this)
      {
        // Monitor locks are re-entrant, so calling SetInt while this lock is held does not
        // deadlock, and holding it across the read and the write keeps the increment whole against
        // other locked callers.
        int current = myCurrentUserProfile.getInt(key, 0);
        SetInt(key, current + delta);
      }
    }

    public int GetInt(string key)
    {
      lock (this)
      {
        // With 0 as the fallback, callers cannot tell an unset key from a stored zero;
        // isPropertyExist makes that distinction.
        return myCurrentUserProfile.getInt(key, 0);
      }
    }

    public bool isPropertyExist(string key)
    {
      lock (this)
      {
        return myCurrentUserProfile.containsKey(key);
      }
    }

    public int GetIntOrDefault(string key, int defaultValue)
    {
      lock (this)
      {
        return myCurrentUserProfile.getInt(key, defaultValue);
      }
    }

    public void SetFloat(string key, float value)
    {
      lock (this)
      {
        myCurrentUserProfile.add(key, value);
      }
    }

    public float GetFloat(string key)
    {
      lock (this)
      {
        return myCurrentUserProfile.getFloat(key, 0f);
      }
    }

    public float GetFloatOrDefault(string key, float defaultValue)
    {
      lock (this)
      {
        return myCurrentUserProfile.getFloat(key, defaultValue);
      }
    }

    public void SetDouble(string key, double value)
    {
      lock (this)
      {
        myCurrentUserProfile.add(key, value);
      }
    }

    public double GetDouble(string key)
    {
      lock (this)
      {
        return myCurrentUserProfile.getDouble(key, 0d);
      }
    }

    public void SetBool(string key, bool value)
    {
      lock (this)
      {
        myCurrentUserProfile.add(key, value);
      }
    }

    public bool GetBool(string key)
    {
      lock (this)
      {
        return myCurrentUserProfile.getBool(key, false);
      }
    }

    public bool GetBoolOrDefault(string key, bool defaultValue)
    {
      lock (this)
      {
        return myCurrentUserProfile.getBool(key, defaultValue);
      }
    }

    public void SetString(string key, string value)
    {
      lock (this)
      {
        myCurrentUserProfile.add(key, value);
      }
    }

    public string GetString(string key)
    {
      lock (this)
      {
        // Missing keys read as the empty string here, unlike GetStr, which passes no fallback.
        return myCurrentUserProfile.getString(key, "");
      }
    }

    public Str GetStr(string key)
    {
      lock (this)
      {
        return myCurrentUserProfile.getStr(key);
      }
    }

    public Str GetStrOrDefault(string key, Str defaultValue)
    {
      lock (this)
      {
        return myCurrentUserProfile.getStr(key, defaultValue);
      }
    }

    public string GetStringOrDefault(string key, string defaultValue)
    {
      lock (this)
      {
        return myCurrentUserProfile.getString(key, defaultValue);
      }
    }

    public void SetChosenGameplayMode(Str mode)
    {
      SetString(ni.game.logic.SystemStrings.str_chosenGameplayMode.String, mode.String);
    }

    public void SetCurrentGameplayMode(Str mode)
    {
      SetString(ni.game.logic.SystemStrings.str_currentGameplayMode.String, mode.String);
      // The event fires after the value is stored, so handlers reading GetCurrentGameplayMode see
      // the new mode.
      GameContext.eventRouter.fireEvent(new DifficultyChangedEvent(mode));
    }

    public void updateCurrentDifficulty()
    {
      // Copies the chosen mode into the current one, which also fires DifficultyChangedEvent.
      SetCurrentGameplayMode(GetChosenGameplayMode());
    }

    public Str GetChosenGameplayMode()
    {
      return GetStr(ni.game.logic.SystemStrings.str_chosenGameplayMode.String);
    }

    public Str GetCurrentGameplayMode()
    {
      return GetStr(ni.game.logic.SystemStrings.str_currentGameplayMode.String);
    }

    public JsonSerializer AddObject(string key, JsonSerializer value)
    {
      lock (this)
      {
        return myCurrentUserProfile.addObject(key, value);
      }
    }

    public JsonSerializer GetObject(string key)
    {
      lock (this)
      {
        return myCurrentUserProfile.getObject(key);
      }
    }

    public JsonSerializer.Array AddArray(string key)
    {
      lock (this)
      {
        return myCurrentUserProfile.addArray(key, null);
      }
    }

    public JsonSerializer.Array GetArray(string key)
    {
      lock (this)
      {
        return myCurrentUserProfile.getJsonSerializerArray(key);
      }
    }

    public int GetUserCount()
    {
      // Safe before loading: a null list counts as zero players.
      if (myUsers != null)
      {
        return myUsers.size();
      }
      return 0;
    }

    public string GetUserName(int index)
    {
      // Like the other index-based user accessors, this needs myUsers loaded and does not take the
      // lock.
      return myUsers.getItem(index).getString("name", "");
    }

    public string GetUserId(int index)
    {
      return myUsers.getItem(index).getString("id", "");
    }

    public float GetUserFloat(int index, string key, float defaultValue = 0f)
    {
      // Returns defaultValue when the list is empty or the entry at index is null.
      if (myUsers.size() != 0)
      {
        JsonSerializer user = myUsers.getItem(index);
        if (user != null)
        {
          return user.getFloat(key, defaultValue);
        }
      }
      return defaultValue;
    }

    public void SetUserFloat(int index, string key, float value)
    {
      if (myUsers.size() != 0 && myUsers.getItem(index) != null)
      {
        myUsers.getItem(index).add(key, value);
      }
    }

    public string GetCurrentUserName()
    {
      string currentId;
      lock (this)
      {
        currentId = myUserProfilesInfo.getString("currentPlayerId", string.Empty);
      }
      // Compares the stored "currentPlayerId" with each entry's id; no match, including a missing
      // id, gives the empty string.
      for (int i = 0; i < myUsers.size(); i++)
      {
        if (GetUserId(i) == currentId)
        {
          return GetUserName(i);
        }
      }
      return string.Empty;
    }

    public int GetCurrentUserIndex()
    {
      string currentId;
      lock (this)
      {
        currentId = myUserProfilesInfo.getString("currentPlayerId", string.Empty);
      }
      for (int i = 0; i < myUsers.size(); i++)
      {
        if (GetUserId(i) == currentId)
        {
          return i;
        }
      }
      // No match falls back to index 0, so callers such as AddProfileCompletion and
      // SwitchToLastUser then act on the first player.
      return 0;
    }

    public void SetCurrentUser(int index)
    {
      string userId = GetUserId(index);
      // Reselecting the same player only repeats the event; the profile in memory is not reloaded,
      // so unsaved changes stay.
      if (myCurrentPlayerId == userId)
      {
        GameContext.eventRouter.fireEvent(new PlayerChangedEvent(index));
        return;
      }
      // The new id is persisted before the profile is loaded; if LoadCurrentUserProfile throws,
      // the info file already names the new player and no PlayerChangedEvent is fired.
      myCurrentPlayerId = userId;
      lock (this)
      {
        myUserProfilesInfo.add("currentPlayerId", myCurrentPlayerId);
      }
      SaveUserProfilesInfo();
      LoadCurrentUserProfile();
      GameContext.eventRouter.fireEvent(new PlayerChangedEvent(index));
    }

    public void DeleteUser(int index)
    {
      string userId = GetUserId(index);
      string path = GameContext.GetProfilesDirectory() + "/" + userId + ".txt";
      // Level data files are removed only when the profile file itself is found.
      if (File.Exists(path))
      {
        File.Delete(path);
        DeleteUserLevelFiles(userId);
        GameContext.GetLogger(LogLevel.core)?.Log("blue", "Delete user profile: " + path);
      }
      else
      {
        GameContext.GetLogger(LogLevel.core)?.Log("blue", "User profile for delete not found: " + path);
      }
      lock (this)
      {
        // Forgetting the in-memory id makes SaveProfileImmediately and SaveLevelData skip until
        // another player is selected.
        if (myCurrentPlayerId == userId)
        {
          myCurrentPlayerId = null;
        }
      }
      // Removing the entry shifts later players down one index, so indexes held by callers go
      // stale; ProfileChangedEvent carries the removed index.
      myUsers.removeItem(index);
      GameContext.eventRouter.fireEvent(new ProfileChangedEvent(index));
      SaveUserProfilesInfo();
    }

    private void DeleteUserLevelFiles(string userId)
    {
      lock (this)
      {
        if (string.IsNullOrEmpty(userId))
        {
          return;
        }
        if (Directory.Exists(GameContext.GetLevelDataDirectory()))
        {
          // Level files are named <id>.<level>.txt (see GetLevelDataPath), so the pattern
          // "<id>.*.txt", for example "profile3.*.txt", takes every level of that player.
          PathUtils.DeleteFiles(GameContext.GetLevelDataDirectory(), userId + ".*.txt", SearchOption.TopDirectoryOnly);
        }
      }
    }

    public bool CreateUser(string name)
    {
      string userId, path, emptyProfile;
      JsonSerializer profile;
      // Names must be unique; a duplicate returns false with nothing written.
      for (int i = 0; i < myUsers.size(); i++)
      {
        if (myUsers.getItem(i).getString("name", "") == name)
        {
          return false;
        }
      }
      // Skips suffixes whose file already exists. Example: myId 2 with profile2.txt present tries
      // profile2, moves to 3, finds profile3 free and leaves myId at 4.
      do
      {
        userId = "profile" + myId.ToString();
        path = GameContext.GetProfilesDirectory() + "/" + userId + ".txt";
        myId++;
      } while (File.Exists(path));
      // The new player starts with an empty object written through the encrypted writer, so
      // ReadProfileFile can load it and File.Replace has a destination on later saves.
      emptyProfile = "{}";
      profile = new JsonSerializer();
      profile.unSerialize(emptyProfile);
      WriteFile(path, profile.serialize());
      lock (this)
      {
        // The counter is stored as text; LoadUserProfilesInfo reads it back with getInt.
        myUserProfilesInfo.add("idGenerator", string.Empty + myId.ToString());
      }
      // addItem appends, so the new player takes the last index, which SwitchToLastUser relies on.
      JsonSerializer user = myUsers.addItem();
      user.add("id", userId);
      user.add("name", name);
      SaveUserProfilesInfo();
      return true;
    }

    public void SaveUserProfilesInfo()
    {
      // The directory is created first because CreateUserProfilesInfo deletes it.
      Directory.CreateDirectory(GameContext.GetProfilesDirectory());
      string path = GameContext.GetProfilesDirectory() + "/UserProfilesInfo.txt";
      lock (this)
      {
        WriteFile(path, myUserProfilesInfo.serialize());
      }
    }

    public bool HasUsers()
    {
      // True once a list is loaded or created, even if it holds no players.
      return myUsers != null;
    }

    /// <summary>
    /// True when the list is loaded and the stored current id names one of its players.
    /// </summary>
    public bool isCurrentPlayerExist()
    {
      return GetUserCount() > 0 && GetCurrentUserName() != string.Empty;
    }

    public void LoadUserProfilesInfo()
    {
      Directory.CreateDirectory(GameContext.GetProfilesDirectory());
      string path = GameContext.GetProfilesDirectory() + "/UserProfilesInfo.txt";
      GameContext.GetLogger(LogLevel.core)?.Log("blue", "Load user profiles info: " + path);
      // Used here only to check for the file and read it.
      TextFileWriter file = new TextFileWriter(path, Encoding.UTF8);
      if (!file.Exists())
      {
        // A missing info file starts a fresh, empty player list.
        CreateUserProfilesInfo();
        return;
      }
      string text = ReadProfileText(file);
      lock (this)
      {
        myUserProfilesInfo = new JsonSerializer();
        myUserProfilesInfo.unSerialize(text);
        // An info file that fails validation throws GameLoadException out of this method.
        if (!myUserProfilesInfo.validate())
        {
          throw new GameLoadException("Error while unserializing user profiles info");
        }
        myUsers = myUserProfilesInfo.getJsonSerializerArray("users");
        if (myUsers == null)
        {
          // Files without "users" get an empty array, so myUsers is never null after a successful
          // load.
          myUsers = myUserProfilesInfo.addArray("users", null);
        }
        myId = myUserProfilesInfo.getInt("idGenerator", 0);
      }
      // Re-saving writes back any "users" array just added.
      SaveUserProfilesInfo();
    }

    public void CreateUserProfilesInfo()
    {
      GameContext.GetLogger(LogLevel.core)?.Log("blue", "Create user profiles info");
      string emptyInfo = "{ \"idGenerator\" : \"0\" }";
      lock (this)
      {
        myUserProfilesInfo = new JsonSerializer();
        myUserProfilesInfo.unSerialize(emptyInfo);
        myUsers = myUserProfilesInfo.addArray("users", null);
      }
      myId = 0;
      // Profile and temp files are deleted first, then the whole profiles directory with anything
      // else in it; SaveUserProfilesInfo recreates it holding only the new info file.
      PathUtils.DeleteFiles(GameContext.GetProfilesDirectory(), "profile*.txt|profile*.tmp", SearchOption.TopDirectoryOnly);
      if (Directory.Exists(GameContext.GetProfilesDirectory()))
      {
        Directory.Delete(GameContext.GetProfilesDirectory(), true);
      }
      SaveUserProfilesInfo();
    }

    private void LoadCurrentUserProfile()
    {
      string path = GameContext.GetProfilesDirectory() + "/" + myCurrentPlayerId + ".txt";
      GameContext.GetLogger(LogLevel.core)?.Log("blue", "Load user profile: " + path);
      // Missing or undecryptable files throw GameLoadException from ReadProfileFile, outside the
      // try below, so they are not passed to errorManager.
      string text = ReadProfileFile(path);
      try
      {
        myCurrentUserProfile.unSerialize(text);
        if (!myCurrentUserProfile.validate())
        {
          throw new GameLoadException("Error while unserializing user profile: " + myCurrentPlayerId);
        }
        LoadTimedData();
      }
      catch (Exception e)
      {
        // Any failure in parsing, validation or timed-data loading is registered and rethrown as a
        // GameLoadException naming the player.
        GameContext.errorManager.registerException(e, "");
        throw new GameLoadException("Error while unserializing user profile: " + myCurrentPlayerId);
      }
    }

    private void LoadTimedData()
    {
      // Cleared first so timed entries of the previous player do not carry over.
      myCurrentTimedData.Clear();
      JsonSerializer.Array items = myCurrentUserProfile.getJsonSerializerArray("TimedData");
      if (items != null)
      {
        for (int i = 0; i < items.size(); i++)
        {
          JsonSerializer item = items.getItem(i);
          myCurrentTimedData.Add(item.getStr("key"), new ProfileValue(item.getDouble("lastUpdateTimeStamp", 0d), item.getDouble("timeRemaining", 0d)));
        }
      }
      // Every loaded entry gets the current time through updateWithoutTimeChange before use.
      updateAllTimedDataWithoutTimeChange();
    }

    private void StoreTimedData()
    {
      // Entries are brought up to the current time before their values are written, then the old
      // "TimedData" array is dropped and rebuilt from the registry.
      updateAllTimedDataWithTimeChange();
      myCurrentUserProfile.remove("TimedData");
      JsonSerializer.Array items = myCurrentUserProfile.addArray("TimedData", null);
      for (int i = 0; i < myCurrentTimedData.Count(); i++)
      {
        ProfileValue value = myCurrentTimedData.GetValueAt(i);
        Str key = myCurrentTimedData.GetKeyAt(i);
        JsonSerializer item = new JsonSerializer();
        item.add("key", key);
        item.add("lastUpdateTimeStamp", value.LastUpdateTimeStamp);
        item.add("timeRemaining", value.TimeRemaining);
        items.addItem(item);
      }
    }

    public void SetTimedData(Str key, double timeRemaining)
    {
      // Stores the current Unix seconds as the entry's last update time next to timeRemaining;
      // none of the timed-data methods take the lock.
      ProfileValue value = new ProfileValue(TimeManager.GetUnixSeconds(), timeRemaining);
      myCurrentTimedData.Add(key, value);
    }

    public void RemoveTimedData(Str key)
    {
      myCurrentTimedData.Remove(key);
    }

    public ProfileValue GetTimedData(Str key)
    {
      return myCurrentTimedData.Get(key);
    }

    public void updateAllTimedDataWithoutTimeChange()
    {
      double now = TimeManager.GetUnixSeconds();
      for (int i = 0; i < myCurrentTimedData.Count(); i++)
      {
        myCurrentTimedData.GetValueAt(i).updateWithoutTimeChange(now);
      }
    }

    public void updateAllTimedDataWithTimeChange()
    {
      double now = TimeManager.GetUnixSeconds();
      for (int i = 0; i < myCurrentTimedData.Count(); i++)
      {
        myCurrentTimedData.GetValueAt(i).updateWithTimeChange(now);
      }
    }

    private string ReadProfileFile(string path)
    {
      TextFileWriter file = new TextFileWriter(path, Encoding.UTF8);
      // Both a missing file and any read or decrypt failure become GameLoadException, the latter
      // naming the current player even when the file is level data.
      if (!file.Exists())
      {
        throw new GameLoadException("File " + path + " is not exists");
      }
      try
      {
        return ReadProfileText(file);
      }
      catch (Exception)
      {
        throw new GameLoadException("Error while decrypting user profile: " + myCurrentPlayerId);
      }
    }

    public void ResetCurrentUserProfile()
    {
      lock (this)
      {
        // Clears only the in-memory profile; the file on disk is unchanged until the next save.
        myCurrentUserProfile.unSerialize("{}");
        myCurrentTimedData.Clear();
      }
    }

    public void SetSaveBlocked(bool blocked)
    {
      isSaveBlocked = blocked;
    }

    public void SaveProfile(bool immediately = false)
    {
      if (isSaveBlocked)
      {
        return;
      }
      // EntityLinker is fired before either save path, so its handlers run before the profile is
      // serialized.
      GameContext.eventRouter.fireEvent(new EntityLinker());
      if (immediately)
      {
        SaveProfileImmediately();
        return;
      }
      // Otherwise the write runs later in OnSaveJob through asyncProcessor, which checks for a
      // selected player again at that time.
      GameContext.asyncProcessor.Schedule(0L, new JobCallback(OnSaveJob), "save profile", false, 0, null);
    }

    private void SaveProfileImmediately()
    {
      lock (this)
      {
        // Without a selected player, for example after DeleteUser or before SetCurrentUser,
        // nothing is written.
        if (string.IsNullOrEmpty(myCurrentPlayerId))
        {
          return;
        }
        StoreTimedData();
        string text = myCurrentUserProfile.serialize();
        Directory.CreateDirectory(GameContext.GetProfilesDirectory());
        string tmpPath = GameContext.GetProfilesDirectory() + "/" + myCurrentPlayerId + ".tmp";
        // The data goes to <id>.tmp and is read back; only an exact match replaces <id>.txt, so a
        // bad write leaves the previous profile intact and the .tmp behind.
        WriteFile(tmpPath, text);
        if (ReadProfileFile(tmpPath) == text)
        {
          string path = GameContext.GetProfilesDirectory() + "/" + myCurrentPlayerId + ".txt";
          string backupPath = GameContext.GetProfilesDirectory() + "/" + myCurrentPlayerId + ".back";
          // File.Replace needs the destination to exist, which CreateUser ensures; the old file is
          // moved to .back and that backup is then deleted.
          File.Replace(tmpPath, path, backupPath);
          File.Delete(backupPath);
        }
      }
    }

    public void SaveLevelData(string data, int level)
    {
      lock (this)
      {
        if (string.IsNullOrEmpty(myCurrentPlayerId))
        {
          return;
        }
        string directory = GameContext.GetLevelDataDirectory();
        Directory.CreateDirectory(directory);
        string path = GetLevelDataPath(level);
        // A first save for a level writes straight to the final path, since File.Replace cannot
        // replace a file that does not exist.
        if (!File.Exists(path))
        {
          WriteFile(path, data);
          return;
        }
        string tmpPath = StringUtils.createString(directory, "/" + myCurrentPlayerId, ".", level.ToString(), ".tmp");
        WriteFile(tmpPath, data);
        if (ReadProfileFile(tmpPath) == data)
        {
          string backupPath = StringUtils.createString(directory, "/" + myCurrentPlayerId, ".", level.ToString(), ".back");
          File.Replace(tmpPath, path, backupPath);
          File.Delete(backupPath);
        }
      }
    }

    public bool HasLevelData(int level)
    {
      return File.Exists(GetLevelDataPath(level));
    }

    public string GetLevelDataPath(int level)
    {
      string directory = GameContext.GetLevelDataDirectory();
      // For player "profile3" and level 7 the path ends in "/profile3.7.txt"; the temp and backup
      // names follow the same pattern.
      return StringUtils.createString(directory, "/" + myCurrentPlayerId, ".", level.ToString(), ".txt");
    }

    public string LoadLevelData(int level)
    {
      string path = GetLevelDataPath(level);
      if (!File.Exists(path))
      {
        // Null means no data is saved for this level.
        return null;
      }
      return ReadProfileFile(path);
    }

    public void DeleteLevelData(int level)
    {
      string path = GetLevelDataPath(level);
      if (File.Exists(path))
      {
        File.Delete(path);
      }
    }

    private void WriteFile(string path, string text)
    {
      // Every file this class writes goes through the crypter, which is why reads use DecryptFile
      // rather than plain text reads.
      mySimpleCoder.EncryptToFile(path, text);
    }

    public string DecryptFile(TextFileWriter file)
    {
      return mySimpleCoder.DecryptStream(file);
    }

    public string ReadProfileText(TextFileWriter file)
    {
      return DecryptFile(file);
    }

    public bool GetHintCheckboxState()
    {
      // Falls back to the configured ShowHints value until the player stores a checkbox state.
      return GetBoolOrDefault("CURRENT_HINT_CHECKBOX_STATE", ConfigConstants.ShowHints());
    }

    public void SetHintCheckboxState(bool state)
    {
      SetBool("CURRENT_HINT_CHECKBOX_STATE", state);
    }

    public int UpdateStarsOnLevel(int level, int stars)
    {
      string key = StringUtils.createString("_StarsCountOnLevel", level.ToString());
      int current = GetInt(key);
      // Only raises the stored count. Example: with 2 stored, 3 stars stores and returns 3, while
      // 1 star keeps and returns 2.
      if (stars - current > 0)
      {
        SetInt(key, stars);
        return stars;
      }
      return current;
    }

    public void UpdateCompletionOnLevel(int level, float percent)
    {
      string key = StringUtils.createString("CompletingPercentOnLevel", level.ToString());
      float current = GetFloat(key);
      float delta = percent - current;
      // Completion only grows, and only the gain is passed on to the player's total.
      if (delta > 0f)
      {
        SetFloat(key, percent);
        AddProfileCompletion(delta);
      }
    }

    private void AddProfileCompletion(float delta)
    {
      int levelsCount;
      if (ConfigConstants.CollectorsEdition())
      {
        levelsCount = ConfigConstants.LevelsNumber() + ConfigConstants.ExtraLevelsNumber();
      }
      else
      {
        levelsCount = ConfigConstants.LevelsNumber();
      }
      // Each level adds its gain divided by the level count. Example: with 10 levels, a level
      // rising from 40 to 100 has a delta of 60 and adds 6 to the total.
      float share = delta / levelsCount;
      // The total lives on the player's entry in the users list and the info file is saved at
      // once; an unmatched current id falls back to index 0.
      JsonSerializer user = myUsers.getItem(GetCurrentUserIndex());
      float current = user.getFloat(str_profileCompletionPercent.String, 0f);
      user.add(str_profileCompletionPercent.String, current + share);
      SaveUserProfilesInfo();
    }

    public float GetCompletionOnLevel(int level)
    {
      string key = StringUtils.createString("CompletingPercentOnLevel", level.ToString());
      return GetFloat(key);
    }

    public float GetProfileCompletion(int index)
    {
      // Reads the total straight from the users list, so it works for any player without loading
      // their profile.
      return myUsers.getItem(index).getFloat(str_profileCompletionPercent.String, 0f);
    }

    /// <summary>
    /// Counts one more play of the level under "_PLAY_TIMES_LEVEL_&lt;level&gt;", the counter a
    /// failed level raises too.
    /// </summary>
    public void increasePlayedLevelsCount(int level)
    {
      IncrementInt("_PLAY_TIMES_LEVEL_" + level, 1);
    }

    public int GetStarsOnLevel(int level)
    {
      string key = StringUtils.createString("_StarsCountOnLevel", level.ToString());
      return GetInt(key);
    }

    public bool HasSeenDialog(Str level, Str dialogId)
    {
      return GetBool(GetDialogSeenKey(level, dialogId));
    }

    public bool HasSeenTip(Str level, Str tipId)
    {
      return GetBool(GetTipSeenKey(level, tipId));
    }

    public void MarkDialogSeen(Str level, Str dialogId)
    {
      SetBool(GetDialogSeenKey(level, dialogId), true);
    }

    public void MarkTipSeen(Str level, Str tipId)
    {
      SetBool(GetTipSeenKey(level, tipId), true);
    }

    private string GetDialogSeenKey(Str level, Str dialogId)
    {
      // Dialog "d1" on level "L2" gives "dialog_d1_onLvl_L2_wasSeen"; tips use the "tip_" prefix,
      // so the two kinds never share a key.
      return StringUtils.createString("dialog_", dialogId.String, "_onLvl_", level.String, "_wasSeen");
    }

    private string GetTipSeenKey(Str level, Str tipId)
    {
      return StringUtils.createString("tip_", tipId.String, "_onLvl_", level.String, "_wasSeen");
    }

    public void SwitchToLastUser()
    {
      // Resets the current player: their entry and files are removed, a new empty profile with a
      // fresh id is created under the same name, and that new entry is selected.
      string name = GetCurrentUserName();
      DeleteUser(GetCurrentUserIndex());
      CreateUser(name);
      // CreateUser appends, so the new player sits at GetUserCount() - 1.
      SetCurrentUser(GameContext.userProfile.GetUserCount() - 1);
      UpdateGlobalResources();
      SaveProfile(false);
    }

    public void UpdateGlobalResources()
    {
      // Starting values come from GameConfig with a fixed worker limit of 5; only coins and
      // research points fire update events.
      SetInt(ni.ui.levelui.SpecialResource.GLOBAL_COINS.ToString(), GameConfig.StartCoinsCount());
      SetInt(ni.ui.levelui.SpecialResource.RESEARCH_POINTS.ToString(), GameConfig.StartResearchPointCount());
      SetInt("worker_HIRED", GameConfig.StartHiredWorkersCount());
      SetInt("worker_LIMIT", 5);
      GameContext.eventRouter.fireEvent(new ni.ui.levelui.GlobalResourceUpdateEvent(ni.ui.levelui.SpecialResource.GLOBAL_COINS));
      GameContext.eventRouter.fireEvent(new ni.ui.levelui.GlobalResourceUpdateEvent(ni.ui.levelui.SpecialResource.RESEARCH_POINTS));
    }

    private void OnSaveJob()
    {
      // Runs the same guarded write as an immediate save.
      SaveProfileImmediately();
    }
  }
}
