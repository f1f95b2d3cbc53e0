using UnityEngine;

/// <summary>
/// The characters the player can pick from, and which one is picked, kept across runs.
/// </summary>
public class CharacterManager : MonoBehaviour
{
    private const string SelectedIndexKey = "SelectedCharacter";

    public GameObject[] characters;

    public static CharacterManager Instance { get; private set; }

    public int SelectedIndex
    {
        get
        {
            return PlayerPrefs.GetInt(SelectedIndexKey, 0);
        }
    }

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
