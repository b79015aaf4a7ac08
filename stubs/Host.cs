// Stand-in for BepInEx, GTFO-API and the game, called members only; the top-level statements play the host.
global using Vector3 = System.Numerics.Vector3;
using BepInEx.Unity.IL2CPP;
using GTFO.API;
using OpeningDoorHearing;

// Each argument is the GUID of a plugin already loaded.
foreach (var guid in args) IL2CPPChainloader.Instance.Plugins[guid] = null;
new Plugin().Load();
LevelAPI.OnBuildStart?.Invoke();
var door = new LG_Door { m_linksFrom = new LG_Area(), m_linksTo = new LG_Area() };
var player = new PlayerAgent { Area = door.m_linksFrom };
var sleepers = new[] { new EnemyAgent(door.m_linksTo, 20), new EnemyAgent(door.m_linksTo, 40) };
door.OnSyncDoorStatusChange(eDoorStatus.Opening);
player.Noise = Agent.NoiseType.Shoot;
foreach (var enemy in sleepers) Console.WriteLine($"{enemy.Position.Z} m: {(enemy.IsHibernating ? "asleep" : "awake")}");

namespace BepInEx
{
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency, SoftDependency }
        public BepInDependency(string guid, DependencyFlags flags) { }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public void LogInfo(object data) => Console.WriteLine($"[Info] {data}");
        public void LogWarning(object data) => Console.WriteLine($"[Warning] {data}");
        public void LogError(object data) => Console.WriteLine($"[Error] {data}");
    }
}

namespace BepInEx.Configuration
{
    /// <summary>
    /// ConfigEntry.Value is a plain field here, so setting it raises no SettingChanged event,
    /// unlike BepInEx, where Value is a property that does.
    /// </summary>
    public class ConfigEntry<T>
    {
        public T Value;
    }

    public class ConfigFile
    {
        /// <summary>
        /// Bind ignores the section, key and description and always returns the default. BepInEx
        /// instead reads any saved value from the config file.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) => new() { Value = defaultValue };
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        public Logging.ManualLogSource Log = new();
        public Configuration.ConfigFile Config = new();
        public abstract void Load();
    }

    public class IL2CPPChainloader
    {
        public static IL2CPPChainloader Instance = new();
        public Dictionary<string, object> Plugins = new();
    }
}

namespace BepInEx.Unity.IL2CPP.Utils { }

namespace GTFO.API
{
    public static class LevelAPI
    {
        public static Action OnBuildStart, OnLevelCleanup;
    }
}

public enum eDoorStatus { Closed, Opening, Open }

public class LG_Area
{
    public List<EnemyAgent> Enemies = new();
}

public class LG_Door
{
    public LG_Area m_linksFrom, m_linksTo;
    public void OnSyncDoorStatusChange(eDoorStatus status) { }
}

public class LG_WeakDoor : LG_Door { }

public class Agent
{
    public enum NoiseType { None, Shoot }
    public Vector3 Position;
    public LG_Area Area;
    public NoiseType Noise { get; set; }
}

public class PlayerAgent : Agent { }

public class EnemyAgent : Agent
{
    public bool IsHibernating = true;
    public float HearingAcross = 30, HearingFar = 10;

    public EnemyAgent(LG_Area area, float z)
    {
        Area = area;
        Position = new Vector3(0, 0, z);
        area.Enemies.Add(this);
    }

    public void Wakeup() => IsHibernating = false;
    public void BulletDamage(float damage, Agent sourceAgent) { }
}
