using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Facebook.Unity;
using PlayFab;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class HostSettings
{
    public string DataFolder = "data";
    public bool DevelopmentBuild;
    public string Version;
    public bool Editor;
    /// <summary>When false, the engine's log lines are left out of the screen.</summary>
    public bool ShowLog = true;
}

/// <summary>
/// Runs the engine stand-in: starts at the menu, takes one command at a time and returns the
/// screen as text. Each command lets enough game time pass for tweens and service answers.
/// </summary>
public class HostApp
{
    private const float Frame = 1f / 30f;
    private const float Settle = 1f;

    private readonly List<string> log = new List<string>();
    private bool showLog;
    private int urlsShown;
    private Vector3 pointer;
    private bool pressed;

    public bool Ended { get; private set; }

    public string Start(HostSettings settings)
    {
        string data = Path.GetFullPath(settings.DataFolder).TrimEnd(Path.DirectorySeparatorChar);
        StubEngine.DataPath = data;
        StubEngine.DevelopmentBuild = settings.DevelopmentBuild;
        StubEngine.IsEditor = settings.Editor;
        StubEngine.Version = settings.Version ?? StubEngine.Version;
        // Beside the data folder, so the online state outlives a cleared game.
        PlayFabSettings.StatePath = data + "-playfab.json";
        showLog = settings.ShowLog;
        StubEngine.Output = log.Add;
        Application.QuitRequested = false;
        urlsShown = Application.OpenedURLs.Count;

        Scenes.Register();
        StubEngine.LoadFirstScene();
        StubEngine.Run(Settle, Frame);
        return Screen();
    }

    /// <summary>Runs one command line and returns the screen after it.</summary>
    public string Execute(string line)
    {
        string[] a = line.Trim().ToLowerInvariant().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        string note = null;
        try {
            switch (a.Length == 0 ? "show" : a[0]) {
                case "show": break;
                case "click": note = Click(a[1], a.Length > 2 ? int.Parse(a[2]) : 0); break;
                case "key":
                    KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), a[1], true);
                    StubEngine.SetKey(key, true);
                    StubEngine.Step(Frame);
                    StubEngine.SetKey(key, false);
                    StubEngine.Run(Settle, Frame);
                    break;
                case "press": Point(new Vector3(Number(a[1]), Number(a[2]), 0f), true, 0.1f); break;
                case "move": Point(new Vector3(Number(a[1]), Number(a[2]), 0f), pressed, 0.1f); break;
                case "release": Point(pointer, false, Settle); break;
                case "drag": note = DragShape(int.Parse(a[1]), int.Parse(a[2]), int.Parse(a[3])); break;
                case "booster": note = DragBooster(a[1], int.Parse(a[2]), int.Parse(a[3])); break;
                case "wait": StubEngine.Run(Number(a[1]), Frame); break;
                // A paused application gets no frames until it resumes.
                case "pause": StubEngine.SendPause(true); break;
                case "resume": StubEngine.SendPause(false); StubEngine.Run(Settle, Frame); break;
                case "facebook": FB.NextLoginCancelled = a.Length > 1 && a[1] == "cancel"; break;
                case "quit": StubEngine.SendQuit(); Ended = true; break;
                default: note = "unknown command: " + a[0]; break;
            }
        } catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException) {
            note = "bad command: " + line.Trim();
        }
        return (note == null ? "" : note + "\n") + Screen();
    }

    private static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    /// <summary>
    /// Clicks an active, interactable button of that name: the newest, or the Nth (from 1) in the
    /// order the screen lists them, where several share the name.
    /// </summary>
    private string Click(string name, int number)
    {
        List<Button> buttons = Object.FindObjectsOfType<Button>().Where(b => b.interactable && b.name.ToLowerInvariant() == name).ToList();
        Button button = number == 0 ? buttons.LastOrDefault() : buttons.ElementAtOrDefault(number - 1);
        if (button == null) {
            return "no active button " + name;
        }
        button.onClick.Invoke();
        StubEngine.Run(Settle, Frame);
        return null;
    }

    /// <summary>Sets the pointer (screen pixels), then lets the given game time pass.</summary>
    private void Point(Vector3 screen, bool down, float seconds)
    {
        pointer = new Vector3(screen.x, screen.y, 0f);
        pressed = down;
        StubEngine.SetPointer(pointer, down);
        StubEngine.Run(seconds, Frame);
    }

    private string DragShape(int slot, int col, int row)
    {
        ShapeTray tray = Object.FindObjectOfType<ShapeTray>();
        Shape shape = tray == null ? null : Scenes.Get<Shape[]>(tray, "shapes")[slot];
        return shape == null ? "no shape in slot " + slot
            : Drag(Scenes.Get<Transform[]>(tray, "slots")[slot].position, () => shape.OriginPosition, col, row);
    }

    private string DragBooster(string type, int col, int row)
    {
        DraggableBooster booster = Object.FindObjectsOfType<DraggableBooster>().FirstOrDefault(b => b.BoosterType.ToString().ToLowerInvariant() == type);
        return booster == null ? "no booster " + type : Drag(booster.transform.position, () => booster.GraphicsParent.position, col, row);
    }

    /// <summary>
    /// Presses on the world point, then moves the pointer in steps until the dragged marker rests
    /// over the cell (whatever offset the drag keeps from the pointer), releases and settles.
    /// </summary>
    private string Drag(Vector3 from, Func<Vector3> marker, int col, int row)
    {
        Board board = Object.FindObjectOfType<Board>();
        if (board == null) {
            return "no board";
        }
        Camera camera = Camera.main;
        BoardTile cell = board.GetTileAt(col, row);
        Point(camera.WorldToScreenPoint(from), true, 2 * Frame);
        Vector3 at = pointer;
        for (int i = 0; i < 4; i++) {
            Rest(marker);
            Vector3 delta = cell.transform.position - marker();
            delta.z = 0f;
            if (delta.magnitude < 0.05f) {
                break;
            }
            Vector3 next = camera.WorldToScreenPoint(camera.ScreenToWorldPoint(at) + delta);
            for (int k = 1; k <= 4; k++) {
                Point(Vector3.Lerp(at, next, k / 4f), true, Frame);
            }
            at = pointer;
        }
        Point(at, false, Settle);
        return null;
    }

    /// <summary>Steps frames until the marker stops moving (at most five seconds).</summary>
    private static void Rest(Func<Vector3> marker)
    {
        for (int i = 0; i < 150; i++) {
            Vector3 before = marker();
            StubEngine.Step(Frame);
            if ((marker() - before).magnitude < 0.001f) {
                return;
            }
        }
    }

    /// <summary>What the screen shows, as text.</summary>
    public string Screen()
    {
        StringBuilder s = new StringBuilder();
        s.AppendLine("== " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name + " ==");
        Board board = Object.FindObjectOfType<Board>();
        if (board != null) {
            // Rows top to bottom: stack height ('.' empty, '#' no tile), 'B' for a bomb on top.
            s.AppendLine("board (rotation " + board.CurrentRotation + "):");
            s.AppendLine("   " + string.Concat(Enumerable.Range(0, board.Size).Select(x => x + "  ")));
            for (int y = 0; y < board.Size; y++) {
                s.Append(y + "  ");
                for (int x = 0; x < board.Size; x++) {
                    BoardTile tile = board.GetTileAt(x, y);
                    List<TileContent.TileType> types = tile == null ? null : tile.GetContentTypes();
                    s.Append(types == null ? "#  " : types.Count == 0 ? ".  " : types.Count + (types[types.Count - 1] == TileContent.TileType.Bomb ? "B " : "  "));
                }
                s.AppendLine();
            }
        }
        ShapeTray tray = Object.FindObjectOfType<ShapeTray>();
        Shape[] shapes = tray == null ? new Shape[0] : Scenes.Get<Shape[]>(tray, "shapes") ?? new Shape[0];
        for (int i = 0; i < shapes.Length; i++) {
            s.AppendLine("tray " + i + ": " + Describe(shapes[i]));
        }
        foreach (DraggableBooster booster in Object.FindObjectsOfType<DraggableBooster>()) {
            s.AppendLine("booster " + booster.BoosterType + ": uses " + booster.AmountOfUses + ", "
                + (booster.AmountOfUses == 0 ? "used up" : booster.IsOnCooldown ? "cooldown " + Scenes.Get<Text>(booster, "cooldownText").text
                : Scenes.Get<bool>(booster, "canActivate") ? "ready" : "no target"));
        }
        // A popup: an object named so, or holding a popup component, and not inside another.
        List<string> popups = Object.FindObjectsOfType<Transform>().Where(t => IsPopup(t) && !Ancestors(t).Any(IsPopup)).Select(t => t.name).ToList();
        if (popups.Count > 0) {
            s.AppendLine("popups: " + string.Join(", ", popups));
        }
        foreach (Text text in Object.FindObjectsOfType<Text>()) {
            s.AppendLine("text " + string.Join("/", Ancestors(text.transform).Reverse().Select(t => t.name)) + "/" + text.name + ": " + text.text.Replace("\n", "\\n"));
        }
        foreach (Image image in Object.FindObjectsOfType<Image>().Where(i => i.sprite != null)) {
            s.AppendLine("icon " + image.name + ": " + image.sprite.name);
        }
        s.AppendLine("buttons: " + string.Join(" ", Object.FindObjectsOfType<Button>().Where(b => b.interactable).Select(b => b.name)));
        if (Camera.main != null) {
            s.AppendLine("camera size " + Camera.main.orthographicSize.ToString("0.##", CultureInfo.InvariantCulture)
                + ", background " + string.Join(" ", new[] { "ColorBottom", "ColorCenter", "ColorTop" }.Select(Hex)));
        }
        for (; urlsShown < Application.OpenedURLs.Count; urlsShown++) {
            s.AppendLine("url: " + Application.OpenedURLs[urlsShown]);
        }
        // Exceptions that the engine caught in a script show even without the log.
        log.Where(l => showLog || l.StartsWith("Exception")).ToList().ForEach(l => s.AppendLine("log: " + l));
        log.Clear();
        if (Application.QuitRequested) {
            // Quitting ends the application, which tells every behaviour first.
            if (!Ended) {
                StubEngine.SendQuit();
                Ended = true;
            }
            s.AppendLine("application quit");
        }
        return s.ToString().TrimEnd();
    }

    /// <summary>Active or greyed out, then the cells as (x,y)height, 'B' where a bomb is on top.</summary>
    private static string Describe(Shape shape)
    {
        if (shape == null) {
            return "empty";
        }
        ShapeData data = shape.ShapeData;
        return (Scenes.Get<bool>(shape, "isDeactivated") ? "inactive" : "active") + string.Concat(data.BaseCoordinates.Select(c =>
            " (" + c.x + "," + c.y + ")" + data.GetHeightAt(c) + (data.GetSpecialTile(c) == TileContent.TileType.Bomb ? "B" : "")));
    }

    private static bool IsPopup(Transform t) =>
        t.name.ToLowerInvariant().Contains("popup") || t.GetComponents<MonoBehaviour>().Any(m => m.GetType().Name.EndsWith("Popup"));

    private static IEnumerable<Transform> Ancestors(Transform t)
    {
        for (Transform p = t.parent; p != null; p = p.parent) {
            yield return p;
        }
    }

    private static string Hex(string name)
    {
        Color c = Shader.GetGlobalColor(name);
        return "#" + string.Concat(new[] { c.r, c.g, c.b }.Select(v => ((int)(v * 255)).ToString("X2")));
    }
}
