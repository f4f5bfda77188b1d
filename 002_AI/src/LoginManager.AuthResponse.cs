using System.Collections;
using System.IO;
using Daldatec;
using Newtonsoft.Json;
using u;
using UnityEngine;

public partial class LoginManager
{
    /// <summary>
    /// Applies an auth response: the session token ("token"), the user record and game settings
    /// (JSON strings "user" and "settings"), then the player and character records. When the
    /// response does not carry the player, it is fetched from the player service first.
    /// Ends the sign-in with AuthFinished.
    /// </summary>
    IEnumerator GetUserAndCharacterRecord(HTTPResponse login)
    {
        // The token is the "token" string, else (as in the init response) an unnamed string.
        var tokenS = login.GetN<Daldatec.String>("token");
        for (int i = 0; !tokenS.HasValue && i < login.BodyLength; i++)
        {
            var body = login.Body(i);
            if (body.HasValue && body.Value.BodyType == Model.String && string.IsNullOrEmpty(body.Value.Key))
                tokenS = body.Value.Body<Daldatec.String>();
        }
        if (tokenS.HasValue && !string.IsNullOrEmpty(tokenS.Value.Value))
        {
            SetToken(tokenS.Value.Value, true);
            File.WriteAllText(tokenPath, token);
        }

        var userS = login.GetN<Daldatec.String>("user");
        if (userS.HasValue && !string.IsNullOrEmpty(userS.Value.Value))
        {
            user = JsonConvert.DeserializeObject<UserRecord>(userS.Value.Value);
            if (user.meta == null) user.meta = new UserRecord.Meta();
            isAdmin = user.is_admin;
            UpdateCreatedAt(user);
        }

        var settingsS = login.GetN<Daldatec.String>("settings");
        if (settingsS.HasValue && !string.IsNullOrEmpty(settingsS.Value.Value))
            settingsRecord = JsonConvert.DeserializeObject<SettingsRecord>(settingsS.Value.Value);

        var record = login;
        if (!login.GetN<Daldatec.Player>().HasValue)
        {
            bool done = false, ok = false;
            Server.GetPlayerRecord(user.ugid, r => { record = r; ok = done = true; },
                (code, error) => { Debug.LogError($"Player record failed: {code} {error}"); done = true; });
            while (!done) yield return null;
            if (!ok)
            {
                SingleModalContent<DialogBox>.instance.OpenErrorNotification("Lost connection to server. Please try again.",
                    () => StatisticsManager.Quit(), "Okay");
                yield break;
            }
        }

        ApplyPlayerRecord(record);
        RegisterForceFactorLogin();
        SingleMonoBehaviour<SaveLoadManager>.instance?.LoadLevelsFromServer();   // the browsers' lists, once signed in
        AuthFinished();
    }
}
