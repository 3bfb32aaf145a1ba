/*
 * Persists the visualiser's toggles and fill colours in Unity's EditorPrefs, which is editor-only,
 * falling back to DefaultSettings whenever a key is missing or a read throws. Boolean properties
 * query EditorPrefs on every get, while colour properties load once into nullable fields and
 * answer later reads from that cache. Setters write through to EditorPrefs only when the new value
 * differs from the current one, then update their field. Storage errors are logged rather than
 * rethrown, and ResetSettings restores the colours by going through the same setters.
 */
using System;
using UnityEditor;
using UnityEngine;

namespace TimberVisualiser.Settings;

internal static class VisualiserSettings {
  /// <summary>
  /// Prefix for every stored key; the save and get helpers join it to the property name with a dot,
  /// e.g. TimberVisualiserSettings.ShowPivot, so renaming it or a property leaves earlier saved
  /// values unread.
  /// </summary>
  private const string SettingsKey = "TimberVisualiserSettings";

  private static bool _showBlockObjectVisualisations;
  private static bool _showOccupation;
  private static bool _showBaseZ;
  private static bool _showPivot;
  private static bool _showSize;
  private static bool _showEntrance;
  private static bool _showMechanicalVisualisations;
  private static bool _showTransputs;
  private static bool _showCluster;

  /// <summary>
  /// Null means the colour has not been loaded yet; once filled, later gets return the field
  /// without touching EditorPrefs, so a stored value changed by other means is not seen while the
  /// field is set.
  /// </summary>
  private static Color? _occupationFill;
  private static Color? _occupationSlicerFill;
  private static Color? _baseZFill;
  private static Color? _pivotFill;
  private static Color? _sizeFill;
  private static Color? _entranceFill;
  private static Color? _transputFill;
  private static Color? _clusterFill;

  #region Boolean Settings

  /// <summary>
  /// The getter queries EditorPrefs on each call, so the setter's comparison is against the stored
  /// value and assigning the same value writes nothing; every boolean property below follows this
  /// pattern.
  /// </summary>
  public static bool ShowBlockObjectVisualisations {
    get => GetSetting(nameof(ShowBlockObjectVisualisations), DefaultSettings.ShowBlockObjectVisualisations);
    set {
      if (ShowBlockObjectVisualisations != value) SaveSetting(nameof(ShowBlockObjectVisualisations), value);

      _showBlockObjectVisualisations = value;
    }
  }

  public static bool ShowOccupation {
    get => GetSetting(nameof(ShowOccupation), DefaultSettings.ShowOccupation);
    set {
      if (ShowOccupation != value) SaveSetting(nameof(ShowOccupation), value);

      _showOccupation = value;
    }
  }

  public static bool ShowBaseZ {
    get => GetSetting(nameof(ShowBaseZ), DefaultSettings.ShowBaseZ);
    set {
      if (ShowBaseZ != value) SaveSetting(nameof(ShowBaseZ), value);

      _showBaseZ = value;
    }
  }

  public static bool ShowPivot {
    get => GetSetting(nameof(ShowPivot), DefaultSettings.ShowPivot);
    set {
      if (ShowPivot != value) SaveSetting(nameof(ShowPivot), value);

      _showPivot = value;
    }
  }

  public static bool ShowSize {
    get => GetSetting(nameof(ShowSize), DefaultSettings.ShowSize);
    set {
      if (ShowSize != value) SaveSetting(nameof(ShowSize), value);

      _showSize = value;
    }
  }

  public static bool ShowEntrance {
    get => GetSetting(nameof(ShowEntrance), DefaultSettings.ShowEntrance);
    set {
      if (ShowEntrance != value) SaveSetting(nameof(ShowEntrance), value);

      _showEntrance = value;
    }
  }

  public static bool ShowMechanicalVisualisations {
    get => GetSetting(nameof(ShowMechanicalVisualisations), DefaultSettings.ShowMechanicalVisualisations);
    set {
      if (ShowMechanicalVisualisations != value) SaveSetting(nameof(ShowMechanicalVisualisations), value);

      _showMechanicalVisualisations = value;
    }
  }

  public static bool ShowTransputs {
    get => GetSetting(nameof(ShowTransputs), DefaultSettings.ShowTransputs);
    set {
      if (ShowTransputs != value) SaveSetting(nameof(ShowTransputs), value);

      _showTransputs = value;
    }
  }

  public static bool ShowCluster {
    get => GetSetting(nameof(ShowCluster), DefaultSettings.ShowCluster);
    set {
      if (ShowCluster != value) SaveSetting(nameof(ShowCluster), value);

      _showCluster = value;
    }
  }

  #endregion

  #region Color Settings

  public static Color OccupationFill {
    get {
      // ??= calls GetSetting only while the cache is null, so the stored colour is read once per
      // property until the static field is reset.
      _occupationFill ??= GetSetting(nameof(OccupationFill), DefaultSettings.OccupationFill);
      return _occupationFill ?? throw new ArgumentException($"{nameof(OccupationFill)} is not set");
    }
    set {
      // Compares against the cache, not EditorPrefs: if the getter has never run the field is
      // null, null != value is true, and the value is saved even when it equals what is stored;
      // each colour setter behaves this way.
      if (_occupationFill != value) SaveSetting(nameof(OccupationFill), value);

      _occupationFill = value;
    }
  }

  public static Color OccupationSlicerFill {
    get {
      _occupationSlicerFill ??= GetSetting(nameof(OccupationSlicerFill), DefaultSettings.OccupationSlicerFill);
      return _occupationSlicerFill ?? throw new ArgumentException($"{nameof(OccupationSlicerFill)} is not set");
    }
    set {
      if (_occupationSlicerFill != value) SaveSetting(nameof(OccupationSlicerFill), value);

      _occupationSlicerFill = value;
    }
  }

  public static Color BaseZFill {
    get {
      _baseZFill ??= GetSetting(nameof(BaseZFill), DefaultSettings.BaseZFill);
      return _baseZFill ?? throw new ArgumentException($"{nameof(BaseZFill)} is not set");
    }
    set {
      if (_baseZFill != value) SaveSetting(nameof(BaseZFill), value);

      _baseZFill = value;
    }
  }

  public static Color PivotFill {
    get {
      _pivotFill ??= GetSetting(nameof(PivotFill), DefaultSettings.PivotFill);
      return _pivotFill ?? throw new ArgumentException($"{nameof(PivotFill)} is not set");
    }
    set {
      if (_pivotFill != value) SaveSetting(nameof(PivotFill), value);

      _pivotFill = value;
    }
  }

  public static Color SizeFill {
    get {
      _sizeFill ??= GetSetting(nameof(SizeFill), DefaultSettings.SizeFill);
      return _sizeFill ?? throw new ArgumentException($"{nameof(SizeFill)} is not set");
    }
    set {
      if (_sizeFill != value) SaveSetting(nameof(SizeFill), value);

      _sizeFill = value;
    }
  }

  public static Color EntranceFill {
    get {
      _entranceFill ??= GetSetting(nameof(EntranceFill), DefaultSettings.EntranceFill);
      return _entranceFill ?? throw new ArgumentException($"{nameof(EntranceFill)} is not set");
    }
    set {
      if (_entranceFill != value) SaveSetting(nameof(EntranceFill), value);

      _entranceFill = value;
    }
  }

  public static Color TransputFill {
    get {
      _transputFill ??= GetSetting(nameof(TransputFill), DefaultSettings.TransputFill);
      return _transputFill ?? throw new ArgumentException($"{nameof(TransputFill)} is not set");
    }
    set {
      if (_transputFill != value) SaveSetting(nameof(TransputFill), value);

      _transputFill = value;
    }
  }

  public static Color ClusterFill {
    get {
      _clusterFill ??= GetSetting(nameof(ClusterFill), DefaultSettings.ClusterFill);
      return _clusterFill ?? throw new ArgumentException($"{nameof(ClusterFill)} is not set");
    }
    set {
      if (_clusterFill != value) SaveSetting(nameof(ClusterFill), value);

      _clusterFill = value;
    }
  }

  #endregion

  /// <summary>
  /// A write failure is only logged, and the setter still updates its field afterwards; a boolean
  /// getter then reads the old stored value, while a colour getter returns the new cached one.
  /// </summary>
  private static void SaveSetting(string settingKey, bool value) {
    try {
      EditorPrefs.SetBool($"{SettingsKey}.{settingKey}", value);
    } catch (UnityException e) {
      Debug.LogError($"Failed to save visualisation setting for {settingKey}: {e.Message}");
    }
  }

  private static void SaveSetting(string settingKey, float value) {
    try {
      EditorPrefs.SetFloat($"{SettingsKey}.{settingKey}", value);
    } catch (UnityException e) {
      Debug.LogError($"Failed to save visualisation setting for {settingKey}: {e.Message}");
    }
  }

  /// <summary>
  /// Colours are saved as an eight-digit RRGGBBAA hex string, so each channel is quantised to steps
  /// of 1/255; an alpha of 0.25 becomes 40 hex (64) and reads back as about 0.251.
  /// </summary>
  private static void SaveSetting(string settingKey, Color value) {
    try {
      EditorPrefs.SetString($"{SettingsKey}.{settingKey}", ColorUtility.ToHtmlStringRGBA(value));
    } catch (UnityException e) {
      Debug.LogError($"Failed to save visualisation setting for {settingKey}: {e.Message}");
    }
  }

  /// <summary>
  /// EditorPrefs hands back defaultValue when the key is absent, and the catch returns it too, so a
  /// failed read reaches the caller as the default rather than as an exception.
  /// </summary>
  private static bool GetSetting(string settingKey, bool defaultValue) {
    try {
      return EditorPrefs.GetBool($"{SettingsKey}.{settingKey}", defaultValue);
    } catch (Exception e) {
      Debug.LogError($"Failed to get visualisation setting for {settingKey}: {e.Message}");
      return defaultValue;
    }
  }

  private static float GetSetting(string settingKey, float defaultValue) {
    try {
      return EditorPrefs.GetFloat($"{SettingsKey}.{settingKey}", defaultValue);
    } catch (Exception e) {
      Debug.LogError($"Failed to get visualisation setting for {settingKey}: {e.Message}");
      return defaultValue;
    }
  }

  /// <summary>
  /// The default is converted to the same hex form, so a missing key parses just like a saved one;
  /// the leading # is added because the stored string has none. The success flag from
  /// TryParseHtmlString is discarded, so the out colour is returned either way.
  /// </summary>
  private static Color GetSetting(string settingKey, Color defaultValue) {
    try {
      _ = ColorUtility.TryParseHtmlString(
        $"#{EditorPrefs.GetString($"{SettingsKey}.{settingKey}", ColorUtility.ToHtmlStringRGBA(defaultValue))}",
        out var colour
      );
      return colour;
    } catch (Exception e) {
      Debug.LogError($"Failed to get visualisation setting for {settingKey}: {e.Message}");
      return defaultValue;
    }
  }

  /// <summary>
  /// Assigns through the public setters, so each colour that differs from its cached value is saved
  /// and recached, while the boolean toggles keep their stored values.
  /// </summary>
  public static void ResetSettings() {
    OccupationFill = DefaultSettings.OccupationFill;
    OccupationSlicerFill = DefaultSettings.OccupationSlicerFill;
    BaseZFill = DefaultSettings.BaseZFill;
    PivotFill = DefaultSettings.PivotFill;
    SizeFill = DefaultSettings.SizeFill;
    EntranceFill = DefaultSettings.EntranceFill;
    TransputFill = DefaultSettings.TransputFill;
    ClusterFill = DefaultSettings.ClusterFill;
  }
}
