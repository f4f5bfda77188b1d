/*
 * Identifies a level by name and id. LevelRef adds the room instance and the gizmo and
 * construction flags. It can be built from a name and id, a LevelRecord, another LevelRef, a
 * LevelId or a Photon room.
 */
using Photon.Realtime;

public class LevelId
{
    public string name;
    public int id;
    /// <summary>
    /// An id of 0 marks an offline level, and 0 is also the default when no id is given.
    /// </summary>
    public bool isOffline { get { return id == 0; } }
    public string nameWithoutInst
    {
        get
        {
            return name;
        }
    }
    internal bool isNew { get { return name == "New"; } }

    public LevelId(string _name, int _id = 0) { id = _id; name = _name; }
    /// <summary>
    /// Takes the record's title as the name.
    /// </summary>
    public LevelId(LevelRecord rec) { name = rec.title; id = rec.id; }
    public override string ToString() { return name; }
}

public class LevelRef : LevelId
{
    public string instance;
    public bool isGizmo;
    public bool supportsConstruction;

    internal bool isPersonalDaldatec { get { return id < 0; } }

    public LevelRef(string _name, int _id, string _instance = null, bool _isGizmo = false, bool _supportsConstruction = false) : base(_name, _id) { instance = _instance; supportsConstruction = _supportsConstruction; isGizmo = _isGizmo; }
    public LevelRef(LevelRecord rec, string _instance = null, bool _supportsConstruction = false) : base(rec) { instance = _instance; isGizmo = rec.IsGizmoRecord; supportsConstruction = _supportsConstruction; }
    public LevelRef(LevelRef r) : this(r.name, r.id, r.instance, r.isGizmo, r.supportsConstruction) { }
    public LevelRef(LevelId _id, string _instance = null, bool _isGizmo = false, bool _supportsConstruction = false) : base(_id.name, _id.id) { instance = _instance; isGizmo = _isGizmo; supportsConstruction = _supportsConstruction; }
    /// <summary>
    /// The name, id and instance come from the room's properties through PhotonProps; isGizmo stays
    /// false.
    /// </summary>
    public LevelRef(RoomInfo rec, bool _supportsConstruction = false) : base(PhotonProps.GetDisplayName(rec), PhotonProps.GetLevelId(rec)) { instance = PhotonProps.GetInstance(rec); supportsConstruction = _supportsConstruction; }

    public string debugName { get { return string.Format("{0} id:{1} inst:{2}", name, id, instance); } }
}
