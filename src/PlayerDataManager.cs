/*
 * Keeps one in-memory PlayerData record holding the high score, unlocked styles and booster use
 * times, and persists it as JSON under one ObscuredPrefs key. On first use, the static constructor
 * loads the record: it migrates an older plain JSON file into prefs and deletes that file, or else
 * reads the prefs key. Every mutating method edits the record and then calls SaveData. SaveData
 * also pushes to the remote connections when the account is linked.
 */
using System;
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using MiniJSON;

public static class PlayerDataManager {
    static string playerDataPath = "/PlayerData.json";
    static string playerDataKey = "PlayerData";
    static string filePath => Application.persistentDataPath + playerDataPath;

    static PlayerData data;

    public static event Action OnDataCleared;
    public static int HighScore{
        get{
            return (int)data.highestScore2;
        }
    }

    /// <summary>
    /// Because this is a static constructor, it runs before any other member, so every method can
    /// rely on data having been loaded and its collections initialized.
    /// </summary>
    static PlayerDataManager(){
        //set crypto key
        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.CryptoKey = DateTime.Now.ToLongDateString();

        //old save file exists? migrate it into ObscuredPrefs
        if(File.Exists(filePath)){
            var pd = File.ReadAllText(filePath);
            data = JsonUtility.FromJson<PlayerData>(pd);
            MigratePlayerData();
            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetString(playerDataKey, JsonUtility.ToJson(data, true));

            File.Delete(filePath);
        }else if(CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.HasKey(playerDataKey)){
            var pd = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString(playerDataKey);
            data = JsonUtility.FromJson<PlayerData>(pd);
        }

        // If neither the old file nor the prefs key exists, data is the default struct here and
        // Init creates its empty collections; this runs once, on first access to any member.
        data.Init();
    }

    /// <summary>
    /// Calling GetBoosterCooldown here is for its side effect: it removes an expired or unparsable
    /// entry, so the ContainsKey check below then reports the booster as ready.
    /// </summary>
    public static bool IsBoosterReady(BoosterType type){
        if(data.boosterTimeDictionary.ContainsKey(type)){
            GetBoosterCooldown(type);
        }

        return !data.boosterTimeDictionary.ContainsKey(type);
    }

    public static void SaveBoosterUsedTime(BoosterType type){
        Debug.Log("Save Booster Time : " + type +" >> "+ DateTime.Now.ToString());

        // Add keeps the old time (and logs an error) if the type already has one, so a booster can
        // only be saved again after its entry was reset.
        data.boosterTimeDictionary.Add(type, DateTime.Now.ToString());
        SaveData();
    }

    /// <summary>
    /// Worked example: used at 12:00:00 with a 300-second cooldown. At 12:03:00 this returns 2
    /// minutes. At 12:05:00 or later it removes the entry, saves, and returns zero.
    /// </summary>
    public static TimeSpan GetBoosterCooldown(BoosterType type){
        if(!data.boosterTimeDictionary.ContainsKey(type)){
            Debug.LogError("Cannot find Booster type "+ type +" on dictionary!");
            return new TimeSpan(0);
        }

        try{
            // Times are stored with DateTime.ToString and parsed with the current culture, so a
            // culture change between save and load can raise FormatException; such an entry is
            // cleared as an expired one is.
            var lastUsedTime = Convert.ToDateTime(data.boosterTimeDictionary[type]);
            if(lastUsedTime.AddSeconds(BoosterDataController.GetBoosterCooldown(type)) <= DateTime.Now){
                ResetBoosterCooldown(type);
                return new TimeSpan(0);
            }else{
                var leftTime = (lastUsedTime.AddSeconds(BoosterDataController.GetBoosterCooldown(type)) - DateTime.Now);
                return leftTime;
            }
            
        }catch(FormatException){
            Debug.LogError("FormatException! Date Time invalid : " + data.boosterTimeDictionary[type]);
            ResetBoosterCooldown(type);
            return new TimeSpan(0);
        }
    }

    /// <summary>
    /// This saves even when the type had no entry.
    /// </summary>
    public static void ResetBoosterCooldown(BoosterType type){
        Debug.Log("Booster Cooldown reset : "+ type);

        if(data.boosterTimeDictionary.ContainsKey(type)){
            data.boosterTimeDictionary.Remove(type);

        }
        SaveData();
    }

    //-------------------- GAMEPLAY API
    public static void SetHighscore(int score){
        
        // A score equal to the current best is also rejected, so only a strictly higher score is
        // written.
        if(score <= data.highestScore2){
            Debug.Log("Cannot save " + score +" to highscore that is smaller than the current highscore of "+ data.highestScore2);
            return;
        }

        data.highestScore2 = score;
        SaveData();
    }

    public static bool GetStyleUnlocked(string styleName){
        return data.unlockedStyles.Contains(styleName);
    }
    public static void UnlockStyle(string styleName){
        data.unlockedStyles.Add(styleName);
        SaveData();
    }

    public static void ClearUnlockedStyles(){
        data.unlockedStyles.Clear();
        SaveData();
    }

    /// <summary>
    /// Subscribers to OnDataCleared are notified only after the empty record has been saved.
    /// </summary>
    public static void ClearData(){
        
        data = new PlayerData();
        data.Init();

        SaveData();
        
        OnDataCleared?.Invoke();
    }

    public static void SaveData(){
        var pd = JsonUtility.ToJson(data, true);
        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetString(playerDataKey, pd);
        
        // The remote updates are sent only when the account is linked, and they pass null
        // callbacks, so their results are not handled here.
        if(DBConnection_Ctl.Instance && DBConnection_Ctl.Instance.linkedFB){
            ZentrisDBConnection_Ctl.Instance.UpdateGameData(null, null);
            PlayfabManager.Instance.UpdatePlayerStatistics(null);
        }
    }

    // Useful for testing
    public static void DebugCreateJsonSaveData(int highscore) {
        // This writes the old file format with highestScore. The static constructor reads and
        // migrates that file the next time the class initializes.
        data.highestScore = highscore;
        var pd = JsonUtility.ToJson(data, true);
        File.WriteAllText(filePath, pd);
    }

    /// <summary>
    /// The method strips brackets and quotes, then splits on commas. For example, ["a","b"] becomes
    /// "a,b", which becomes the entries a and b. Spaces after commas are kept in the names. The
    /// list is not saved here.
    /// </summary>
    public static void SetStylesFromJson(string styles){
        
        string[] remove_strings = new string[]
        {
            "[",
            "]",
            "\""
        };

        foreach(string str in remove_strings){
            styles = styles.Replace(str, String.Empty);
        }   
        

        string[] stylesArray = styles.Split(',');
        List<string> newStylesList =  new List<string>();
        newStylesList.AddRange(stylesArray);

        // The incoming list replaces the local one only when it has more entries, so a shorter or
        // equal remote list leaves local unlocks untouched.
        if(data.unlockedStyles.Count < stylesArray.Length)
        {
            data.unlockedStyles = newStylesList;
        }

        

    }

    public static string GetStylesJson(){
        
        return Json.Serialize(data.unlockedStyles);
    }

    /// <summary>
    /// Get User Data as Json String
    /// </summary>
    public static string GetUserDataJson(){
        return JsonUtility.ToJson(data);
    }
    /// <summary>
    /// Override user data
    /// </summary>
    public static void SetUserDataJson(string userDataJSON){
        Debug.Log("Overriding Player Data : "+ userDataJSON);

        // The new record is neither passed to Init nor saved, so its collections are whatever the
        // JSON provides, and it persists only on the next SaveData.
        data = JsonUtility.FromJson<PlayerData>(userDataJSON);
    }

    /// <summary>
    /// Worked example: old 45000 and new 30000 gives new 45000. Old 70000 is first zeroed, which
    /// leaves the new score unchanged.
    /// </summary>
    public static void MigratePlayerData(){
        if(data.highestScore > 60000){
            data.highestScore = 0;
            Debug.Log("Deleted old score because over 60k");
        }

        if(data.highestScore > data.highestScore2)
        {
            data.highestScore2 = data.highestScore;
        }
    }
}
