using UnityEngine;

public class RoleRestriction : MonoBehaviour
{
    public bool admin = true;
    public bool employee = true;

    void OnEnable() {
        SetVisibility();
    }

    private void SetVisibility() {
        // The object keeps its current active state until login and scene loading are done.
        if(!LoginManager.isLoggedInAndIsSceneLoaded)
            return;
        // Only the admin flag is checked, and the employee field is not read.
        bool visible = LoginManager.isAdmin && admin;
        gameObject.SetActive(visible);
    }
}
