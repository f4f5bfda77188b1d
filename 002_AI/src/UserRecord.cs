/*
 * Holds a user's account data as a serializable struct, with a nested Meta class for per-user
 * flags and settings. Meta stores completed tutorials, new-user experiences and other one-time
 * markers as string keys in FirstTimeUserExperience. Each named Add or Set method passes its key
 * to Add, which skips keys already present, and each Completed, Seen or Is method tests its key
 * through Contains. Save only sets the internal dirty flag. Because UserRecord is a struct, each
 * copy carries its own field values, but all copies share one Meta instance.
 */
using System;
using System.Collections.Generic;
using EvviNex;

[Serializable]
public struct UserRecord {
    public int ugid;
    /// <summary>
    /// createdAt parses this on demand, so it must hold a string that DateTime.Parse accepts.
    /// </summary>
    public string created_at;
    /// <summary>
    /// Only whether this is empty matters here: isActivated is true for any non-empty value.
    /// </summary>
    public string activated_at;
    public string email;
    public bool is_admin;
    /// <summary>
    /// Meta is a reference type inside the struct, so copies of UserRecord share and change the
    /// same Meta.
    /// </summary>
    public Meta meta;

    [Serializable]
    public class Meta {
        public string FMToken;
        
        public long GizmoNameIndex = -1;
        
        /// <summary>
        /// Contains, Add and Remove each treat a null array as empty.
        /// </summary>
        public string[] FirstTimeUserExperience = new string[0];
	    
	    public int session;
	    
	    /// <summary>
	    /// These fields start at -1 when a Meta is constructed.
	    /// </summary>
	    public int ABTestingGroupVersion = -1;
        
        public int ABTestingGroupId = -1;
        
        public string adid;

        /// <summary>
        /// Set by Save; being internal, it can be read or cleared only from code in the same
        /// assembly.
        /// </summary>
        internal bool dirty;
        
        public bool Contains(string key)
        {
            if (FirstTimeUserExperience == null) return false;
            return UGen.Contains(FirstTimeUserExperience, key);
        }
 
        public void Add(string key)
        {
            // Keeps keys unique, so adding a key that is already present leaves the array
            // unchanged.
            if (Contains(key)) return;
 
            // Copies into a list and back into a new array each time, replacing the field rather
            // than editing the old array.
            List<string> addList = new List<string>(FirstTimeUserExperience ?? new string[0]);
            addList.Add(key);
            FirstTimeUserExperience = addList.ToArray();
        }
        
        public void Remove(string key)
        {
            List<string> addList = new List<string>(FirstTimeUserExperience ?? new string[0]);
            // List.Remove drops only the first match and does nothing if the key is absent.
            addList.Remove(key);
            FirstTimeUserExperience = addList.ToArray();
        }

        public bool TutorialIntroCompleted()
        {
            return Contains("TUT1");
        }

        public bool BuildTutorialCompleted()
        {
            return Contains("TUT2");
        }

        public bool TinkeringTutorialCompleted()
        {
            return Contains("TUT3");
        }

        public void AddTinkeringTut()
        {
            Add("TUT3");
        }

        public bool CommonsTutorialCompleted()
        {
            return Contains("TUT4");
        }

        public void AddCommonsTut()
        {
            Add("TUT4");
        }

        public bool VendingReminderCompleted()
        {
            return Contains("TUT5");
        }

        public void AddVendingReminderTut()
        {
            Add("TUT5");
        }

        public bool QuickmatchNewUserExperienceCompleted()
        {
            return Contains("NUE1");
        }

        public void AddQuickmatchNUE()
        {
            Add("NUE1");
        }

        public bool VendingMachineNewUserExperienceCompleted()
        {
            return Contains("NUE2");
        }

        public void AddVendingMachineNUE()
        {
            Add("NUE2");
        }

        public bool TinkeringNewUserExperienceCompleted()
        {
            return Contains("NUE3");
        }

        public void AddTinkeringNUE()
        {
            Add("NUE3");
        }

        public bool RankedMatchNewUserExperienceCompleted()
        {
            return Contains("NUE4");
        }

        public void AddRankedMatchNUE()
        {
            Add("NUE4");
        }

        public bool KeepAwayNewUserExperienceCompleted()
        {
            return Contains("KA");
        }

        public void AddKeepAwayNUE()
        {
            Add("KA");
        }
        
        public bool TDMNewUserExperienceCompleted()
        {
            return Contains("TDM");
        }

        public void AddTDMNUE()
        {
            Add("TDM");
        }

        public bool MapSavedNewUserExperienceCompleted()
        {
            return Contains("NUE5");
        }

        public void AddMapSavedNUE()
        {
            Add("NUE5");
        }

        public bool MapSubmittedNewUserExperienceCompleted()
        {
            return Contains("NUE6");
        }

        public void AddMapSubmittedNUE()
        {
            Add("NUE6");
        }

        public bool PartUpgradedNewUserExperienceCompleted()
        {
            return Contains("NUE7");
        }

        public void AddPartUpgradedNUE()
        {
            Add("NUE7");
        }

        public bool TutorialTokenNewUserExperienceCompleted()
        {
            return Contains("NUE8");
        }

        public void AddTutorialTokenNUE()
        {
            Add("NUE8");
        }

        public bool QuickmatchPopupSeen()
        {
            return Contains("NUE9");
        }

        public void AddQuickmatchPopupNUE()
        {
            Add("NUE9");
        }

        public bool PointerCardSeen(int index)
        {
            // Builds one key per index; for example, index 3 checks "PCS3".
            return Contains("PCS" + index);
        }

        public void AddPointerCardSeen(int index)
        {   
            Add("PCS" + index);
        }

        public bool IsLinkedToGoogle()
        {
            return Contains("LNKG");
        }

        public void AddLinkedToGoogle()
        {
            Add("LNKG");
        }

        public bool IsLongSessionUser()
        {
            return Contains("LONG");
        }

        public void SetLongSessionUser()
        {   
            Add("LONG");
        }

        /// <summary>
        /// Only marks the record as changed; it writes nothing itself.
        /// </summary>
        public void Save() {
            dirty = true;
        }
    }
    
    public DateTime createdAt {
        get {
            // DateTime.Parse uses the current culture and throws if created_at is null or not a
            // recognised date.
            return DateTime.Parse(created_at);
        }
    }
    
    public bool createdToday {
        get {
            DateTime date = createdAt;
            date = date.Date;
            // Both dates are cut to the day and formatted with the same short-date pattern, so
            // equal strings mean the same calendar day as today's local date. A record created at
            // 23:50 yesterday gives a different string.
            string createdDate = date.ToString("d");
            date = DateTime.Now;
            date = date.Date;
            string today = date.ToString("d");
            return createdDate == today;
        }
    }

    public bool isActivated => !activated_at.IsNullOrEmpty();

    public void SetActivated(){
        // Any non-empty value marks the user as activated, and the call below is a separate step.
        // Since this changes the struct, calling it on a copy leaves the original unchanged.
        activated_at = "1";
        AssetBundleDownloadManager.SaveIsReturningUser();
    }
}
