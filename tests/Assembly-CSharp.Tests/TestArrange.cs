using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DraroZo.Avatar;
using DraroZo.Avatar.UI;
using DraroZo.Services;
using DraroZo.Services.Client;
using DraroZo.Services.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace DraroZo.Tests
{
    // What the job tests reach and arrange alike: the game's services and networked objects, scene objects and panels as
    // their prefabs make them, the serialized fields and the messages of scripts, and what the game logs.
    public static class TestArrange
    {
        /// <summary>
        /// DeclaredOnly, because Field and Call walk up BaseType themselves; a private member of a
        /// base class is never found through the derived type.
        /// </summary>
        private const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static T Service<T>() where T : IGameService => AvatarInitializer.Instance.ServiceManager.GetGameService<T>();

        public static PlayerDataService Player => Service<PlayerDataService>();

        public static IInstanceService Town => Service<IInstanceService>();

        public static BaseGameConfigurationService Config => Service<BaseGameConfigurationService>();

        public static GameManager Game => AvatarInitializer.Instance.GameManager;

        /// <summary>
        /// Null when there is no spawner or its player is not a UNETPlayer.
        /// </summary>
        public static UNETPlayer LocalPlayer => Object.FindObjectOfType<PlayerSpawner>()?.Player as UNETPlayer;

        // The server's copy of a networked object of the client, and the server's connection to the client.
        public static T ServerCopy<T>(NetworkBehaviour client) where T : Component => NetworkServer.objects[client.netId].GetComponent<T>();

        public static NetworkConnection ToClient => ServerCopy<UNETPlayer>(LocalPlayer).connectionToClient;

        /// <summary>
        /// Unity's null check skips destroyed entries. With no match given, the first component of
        /// that type is returned; null if there is none.
        /// </summary>
        public static T ClientObject<T>(Func<T, bool> match = null) where T : Component =>
            ClientScene.objects.Values.Select(v => v != null ? v.GetComponent<T>() : null).FirstOrDefault(c => c != null && (match == null || match(c)));

        /// <summary>
        /// isClient leaves out the server's copy of the same building. Single throws when there is
        /// none or more than one.
        /// </summary>
        public static T ClientBuilding<T>(long uniqueId) where T : BaseBuilding =>
            BaseBuilding.AllBuildings.OfType<T>().Single(b => b.isClient && b.UniqueId == uniqueId);

        public static List<TileData> Tiles(params (int x, int y)[] coordinates) => coordinates.Select(c => Town.GetTile(c.x, c.y)).ToList();

        // A scene object or panel as its prefab makes it: the component on a new RectTransform object, its engine widgets
        // filled (blank children named after their fields) as it is instantiated, and its references to the game's own
        // classes set from the given values; a Type value is an item prefab that the panel holds (an inactive child with
        // that component). Under the given parent (an inactive holder keeps a prefab out of the scene), then active.
        public static T Arrange<T>(params (string Field, object Value)[] references) where T : Component => Arrange<T>((Transform)null, references);

        public static T Arrange<T>(Transform parent, params (string Field, object Value)[] references) where T : Component
        {
            GameObject template = new GameObject(typeof(T).Name);
            // Kept inactive, so that no Awake runs before the references are set.
            template.SetActive(false);
            template.AddComponent<RectTransform>();
            T component = template.AddComponent<T>();
            foreach ((string field, object value) in references)
            {
                if (value is Type type)
                {
                    GameObject prefab = new GameObject(field);
                    // Inactive, so the item prefab never shows or runs; only its component is
                    // referenced.
                    prefab.SetActive(false);
                    prefab.transform.SetParent(template.transform);
                    Set(component, field, prefab.AddComponent(type));
                }
                else
                {
                    Set(component, field, value);
                }
            }
            // Instantiate copies only serialized data, so a reference set on a non-serialized
            // field is lost in the clone.
            GameObject clone = Object.Instantiate(template);
            Object.DestroyImmediate(template);
            if (parent != null)
            {
                // Parented before it is activated, so the clone starts up under its parent.
                clone.transform.SetParent(parent);
            }
            clone.SetActive(true);
            return clone.GetComponent<T>();
        }

        // The town scene's panel manager, with the views (panel prefabs) that a job opens.
        public static PanelManager AddPanelManager(params (PanelViewIdentifier Id, string Path)[] views)
        {
            PanelManager panels = new GameObject("PanelManager").AddComponent<PanelManager>();
            PanelView[] panelViews = views.Select(v => new PanelView { Id = v.Id, PanelPrefabPath = v.Path, PanelType = PanelTypeIdentifier.FULL_SCREEN }).ToArray();
            Set(panels, "_panelViews", panelViews);
            return panels;
        }

        // The panel manager with the panels, toast and popup that it loaded.
        public static void DestroyPanels(PanelManager panels)
        {
            foreach (PanelView view in Get<PanelView[]>(panels, "_panelViews"))
            {
                if (view.PanelObject != null)
                {
                    Object.Destroy(view.PanelObject.gameObject);
                }
            }
            Object.Destroy(Get<Component>(panels, "_toast").gameObject);
            Object.Destroy(Get<Component>(panels, "_popup").gameObject);
            Object.Destroy(panels.gameObject);
            // Object.Destroy takes effect at the end of the frame, so one frame runs before the
            // next test looks at the scene.
            PlayerLoop.RunFrames(1);
        }

        // The engine widgets of a script, by their field names (the blank children named after them), or a child's path.
        public static T Widget<T>(Component owner, string path) where T : Component => owner.transform.Find(path).GetComponent<T>();

        public static void Press(Component owner, string button) => Widget<Button>(owner, button).onClick.Invoke();

        public static string Label(Component owner, string label) => Widget<TextMeshProUGUI>(owner, label).text;

        public static bool Shown(Component owner, string path) => owner.transform.Find(path).gameObject.activeSelf;

        // A serialized field of a script, as the scene sets it (declared on the script's class or a base).
        public static FieldInfo Field(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, Declared);
                if (field != null)
                {
                    return field;
                }
            }
            // A field that no class in the chain declares is a wrong name in the test.
            throw new MissingFieldException(name);
        }

        public static void Set(object target, string field, object value) => Field(target.GetType(), field).SetValue(target, value);

        public static T Get<T>(object target, string field) => (T)Field(target.GetType(), field).GetValue(target);

        // A method of a script run by reflection: a message that the engine or the server delivers (a physics callback; a
        // [ClientRpc]/[TargetRpc] of a class without weaver output, which the client's copy runs as the server's message
        // arrives), or a private handler of a panel.
        public static void Call(object target, string method, params object[] args)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                // The method is found by name only, so an overloaded name throws
                // AmbiguousMatchException.
                MethodInfo found = type.GetMethod(method, Declared);
                if (found != null)
                {
                    // Exceptions thrown by the method, assertion failures included, come back
                    // wrapped in a TargetInvocationException.
                    found.Invoke(target, args);
                    return;
                }
            }
            throw new MissingMethodException(method);
        }

        // What the game prints (Debug.Log) while the action runs; it is printed too.
        public static string Logged(Action action)
        {
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            try
            {
                action();
            }
            finally
            {
                // The console is restored and the captured text is written out even when the
                // action throws.
                Console.SetOut(console);
                console.Write(log.ToString());
            }
            return log.ToString();
        }
    }
}
