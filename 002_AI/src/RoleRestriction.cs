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
        // Employees are admins here (LoginManager.HasRole), so an admin sees objects flagged for
        // admin or for employee, and no one else sees them.
        bool visible = LoginManager.isAdmin && (admin || employee);
        gameObject.SetActive(visible);
    }
}
