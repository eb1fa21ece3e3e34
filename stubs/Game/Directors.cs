// Stand-in for the game's directors and level records: each director sets its static instance in
// Awake, and the host fills the fields.
using System.Collections.Generic;
using UnityEngine;

public sealed class RoundDirector : MonoBehaviour
{
    public static RoundDirector instance;
    public ExtractionPoint extractionPointCurrent;
    public List<ExtractionPoint> extractionPointList = new List<ExtractionPoint>();

    private void Awake()
    {
        instance = this;
    }
}

public sealed class ExtractionPoint : MonoBehaviour
{
    public GameObject extractionArea;
}

public sealed class RunManager : MonoBehaviour
{
    public static RunManager instance;
    public Level levelCurrent;
    public Level levelMainMenu;

    private void Awake()
    {
        instance = this;
    }
}

/// <summary>A level record, known by its name.</summary>
public sealed class Level : Object
{
}

public sealed class GameDirector : MonoBehaviour
{
    public static GameDirector instance;
    public bool DisableInput;
    public Camera MainCamera;

    private void Awake()
    {
        instance = this;
    }
}

public sealed class InputManager : MonoBehaviour
{
    public static InputManager instance;
    public bool textInputsActivePrevFrame;

    private void Awake()
    {
        instance = this;
    }
}
