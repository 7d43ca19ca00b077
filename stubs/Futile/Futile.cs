// Replacement for the sprite framework's entry points (Futile, FutileParams, FAtlasManager,
// RXRectExtensions, FSoundManager). The node tree works for real; drawing is a plain stand-in
// (nothing is drawn), and the missing atlas art and font resolve to blank placeholders.
using System.Collections.Generic;
using UnityEngine;

public class Futile
{
    private static Futile _instance;
    private static FStage _stage;
    private static FAtlasManager _atlasManager;
    private static readonly List<FStage> _stages = new List<FStage>();

    public static Futile instance
    {
        get
        {
            if (_instance == null)
                _instance = new Futile();
            return _instance;
        }
    }

    public static FStage stage
    {
        get { return _stage; }
    }

    // Made on first use, so sprites can be built before (or without) Init.
    public static FAtlasManager atlasManager
    {
        get
        {
            if (_atlasManager == null)
                _atlasManager = new FAtlasManager();
            return _atlasManager;
        }
    }

    public void Init(FutileParams futileParams)
    {
        if (_stage == null)
        {
            _stage = new FStage("Futile.stage");
            _stages.Insert(0, _stage);
        }
    }

    // Adds a stage on top of the others; a stage already added moves to the top.
    public static void AddStage(FStage stageToAdd)
    {
        _stages.Remove(stageToAdd);
        _stages.Add(stageToAdd);
    }

    // Host-facing: the stages in drawing order, the default stage first.
    public static FStage[] GetStages()
    {
        return _stages.ToArray();
    }
}

public class FutileParams
{
    public Vector2 origin;
    public bool shouldLerpToNearestResolutionLevel;

    public FutileParams(bool supportsLandscapeLeft, bool supportsLandscapeRight, bool supportsPortrait, bool supportsPortraitUpsideDown)
    {
    }

    // One resolution only: nothing is drawn.
    public void AddResolutionLevel(float maxLength, float displayScale, float resourceScale, string resourceSuffix)
    {
    }
}

public class FAtlasManager
{
    // Size in pixels of the placeholder every element name resolves to.
    public const float ELEMENT_SIZE = 32f;

    // The atlases and the font are missing art: every element resolves to a placeholder below.
    public void LoadAtlas(string atlasPath)
    {
    }

    public void LoadFont(string name, string elementName, string configPath, float offsetX, float offsetY)
    {
    }

    // The atlas art is missing: every name gives a new blank element covering the whole texture.
    public FAtlasElement GetElementWithName(string elementName)
    {
        FAtlasElement element = new FAtlasElement();
        element.name = elementName;
        element.sourceSize = new Vector2(ELEMENT_SIZE, ELEMENT_SIZE);
        element.uvTopLeft = new Vector2(0f, 1f);
        element.uvTopRight = new Vector2(1f, 1f);
        element.uvBottomLeft = new Vector2(0f, 0f);
        element.uvBottomRight = new Vector2(1f, 0f);
        return element;
    }
}

public static class RXRectExtensions
{
    // True when the rectangles overlap; rectangles that only touch do not.
    public static bool CheckIntersect(this Rect rect, Rect otherRect)
    {
        return rect.xMax > otherRect.xMin && rect.xMin < otherRect.xMax
            && rect.yMax > otherRect.yMin && rect.yMin < otherRect.yMax;
    }
}

// Called only by src/Sound.cs, which nothing creates: bodies that compile, nothing more.
public static class FSoundManager
{
    public static float BGMVolume { get; set; }

    public static void Init() { }
    public static void PreloadSound(string resourceName) { }
    public static void PlaySound(string resourceName, string name, float volume) { }
    public static void StopSound() { }
    public static void KillSpecificSound(string name) { }
    public static void UpdateBGMVolume(float volume) { }
    public static void PlayMusic(string resourceName, float volume) { }
    public static void PlayBGMWithIntro(string resourceName, float volume) { }
    public static void StopMusic() { }
    public static void DontLoop() { }
    public static void PauseMusic() { }
    public static void UnpauseMusic() { }
    public static bool IsPlaying() { return false; }
    public static void CleanupSounds() { }
}
