/*
 * Keeps one persistent controller per active scene and copies intensity and playerIsDead into
 * every child Drummer each frame. The controller destroys itself when the active scene changes to
 * one with a different name.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

public class MusicController : MonoBehaviour
{
    public static MusicController current { get; private set; }
    [Header("SETUP")]
    public AudioMixer mixer;
    public AudioMixerSnapshot snapshot;
    [Header("DRUMMER CONTROL KNOBS")]
    [Range(0, 100)] public float intensity;

    public static string currentSceneName;
    
    [Header("GAME STATE KNOBS")] 
    public bool playerIsDead;

    [Header("DEBUG")] 
    public Drummer[] drummers;
    
    public string attachedSceneName;
    public bool destroying;
    
    public GameObject thing;
    
    
    bool subscribed;
    
    void Awake ()
    {
        currentSceneName = SceneManager.GetActiveScene().name;
        
        if (current != null)
        {     
            // An older controller from a different scene gives way to this one. A duplicate in the
            // same scene destroys itself instead.
            if ( current.attachedSceneName != currentSceneName)
            {
                current.DestroyBecauseSceneChanged();
                // Destroy only takes effect at the end of the frame, so current is cleared now to
                // let the check below register this instance.
                current = null;
            }
            else
            {
                Destroy(gameObject); 
                // The early return means the duplicate never subscribes, and subscribed stays
                // false for OnDestroy.
                return;
            }
        }

        if (current == null)
        {
            current = this;
            attachedSceneName = currentSceneName;
        
            DontDestroyOnLoad(gameObject);
        }

        SceneManager.activeSceneChanged += ActiveSceneChanged;
        subscribed = true;
        
        drummers = GetComponentsInChildren<Drummer>();
    }

    void OnDestroy()
    {
        if (subscribed)
        {
            // The scene event is static. Without this, a destroyed controller's handler would
            // still be invoked.
            SceneManager.activeSceneChanged -= ActiveSceneChanged;
        }
    }
    
    public void DOTHETHING()
    {
        if (thing)
        {
            thing.SetActive(true);
        }
    }
    
    void Start()
    {
        if (snapshot != null)
        {
            // Blends the mixer into the snapshot over one second.
            snapshot.TransitionTo(1);
        }
    }

    void Update()
    {
        for (int i = 0; i < drummers.Length; i++)
        {
            // Pushed every frame, so changes made to the controller reach each Drummer without
            // further calls.
            drummers[i].intensity = intensity;
            drummers[i].playerIsDead = playerIsDead;
        }
    }
    
    void ActiveSceneChanged( Scene oldScene, Scene newScene )
    {
        if (newScene.name != attachedSceneName)
        {
            DestroyBecauseSceneChanged();
        }
    }

    void DestroyBecauseSceneChanged()
    {
        // Guards against destroying twice when both Awake and the scene-change handler trigger it.
        if (destroying) return;
        destroying = true;
        Destroy(gameObject);
    }
}
