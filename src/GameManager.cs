/*
 * Runs one round of the game: it spawns the player's soldiers and waves of enemy mobs, drops
 * supply payloads near the squad, applies collectibles that soldiers touch, and tracks the score
 * through game over and restart. Start calls StartGame, and each Update then recomputes the
 * squad's average ground position (the barycenter), which anchors wave spawn points, the airdrop
 * distance check and the off-screen warning arrow. The lists of mobs, soldiers, bullets,
 * collectibles, payloads and skulls are exposed as properties and through the static Instance that
 * Awake sets. IALogic holds target-picking helpers that scan such lists on the XZ plane.
 */
using GameAnalyticsSDK;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class GameManager : MonoBehaviour {
	
	

    [Header("General")]
    public bool VIDEO_MODE;
    /// <summary>
    /// When set, Start hides the HUD canvas and the cursor, and every LifeBar keeps its renderers
    /// off. Start checks it before VIDEO_MODE, so with both set only this branch runs.
    /// </summary>
    public bool SCREENSHOT_MODE;
    [Space(15)]
    public GameObject ground;
    public GameObject templateCursor;
    public GameObject templateBarycenter;
    public GameObject templateRocks;
    public AudioMixer mainMixer;

    public GameObject _joystick;

    [Header("Units")]
    public GameObject templateMarines;
    public GameObject templateMedic;
    public GameObject templateFlammer;
    public GameObject templateSkull;

    [Header("Mobs")]
    public GameObject templateZergling;
    public GameObject templateQueen;
    public GameObject templateToad;

    [Header ("Bullets")]
    public GameObject templateBulletMarine;

    [Header("Collectibles")]
    public GameObject templateCollectibleMarine;
    public GameObject templateCollectibleHeal;
    public GameObject templateCollectibleMedic;
    public GameObject templateCollectibleFlammer;
    public GameObject templateAirDrop;

    [Header("FX")]
    public GameObject muzzleFlash;
    public GameObject bulletImpact;
    public GameObject airdropFlare;
	public GameObject airdropExplosion;
	public GameObject flamerDeath;
    public GameObject titleGunner;
    public GameObject titleMedic;
    public GameObject titleFlamer;
    public GameObject payloadCrack;
    public GameObject shadow;


    [Space (5)]
    public GameObject marinesSpawn;
    public GameObject medSpawn;
    public GameObject flamerSpawn;

    [Space(5)]
    public GameObject medHeal;

    [Space (5)]
	public GameObject marinesDeath;
    public GameObject medicDeath;
    public GameObject zerglingDeath;
    public GameObject queenDeath;
    public GameObject toadDeath;


    /// <summary>
    /// Counted down by showWarning; each time it reaches zero the warning image swaps colour and
    /// the timer restarts at 0.05 s, which makes the arrow flicker.
    /// </summary>
    float _timerWarning;

    [Header("HUD")]
    public GameObject lifeBarPrefab;

    public GameObject _littleScore;
    public GameObject _littleBestScore;

    public GameObject _gameOver;
    public GameObject _score;
    public GameObject _bestScore;
    public GameObject _restartBtn;

    public GameObject _warning;

    public GameObject soundBullet;
    public GameObject soundBite;
    public GameObject soundTongue;
    public GameObject soundHeal;

    /// <summary>
    /// Compared with the "BestScore" PlayerPrefs key in GameOver.
    /// </summary>
    int _totalScore;

    /// <summary>
    /// Counted down in Update; SpawnWave runs once it reaches zero and either sets a new delay or
    /// sets 0.001 s so that a rejected spawn point is retried on the next frame.
    /// </summary>
    float _timerSpawnMob;

    GameObject _barycenter;
    GameObject _cursor;

    List<Mob> _mobs = new List<Mob>();
    public List<Mob> Mobs { get { return _mobs; } }

    [HideInInspector]
    public int MaxSoldiers = 16;
    List<Soldier> _soldiers = new List<Soldier>();
    public List<Soldier> Soldiers { get { return _soldiers; } }

    /// <summary>
    /// Successful waves since StartGame; SpawnWave turns it into the difficulty step passed to
    /// WaveManager.
    /// </summary>
    public int _nbWaveSpawed;

    List<GameObject> _bullets = new List<GameObject>();
    public List<GameObject> Bullets { get { return _bullets; } }

    List<Collectible> _collectibles = new List<Collectible>();
    public List<Collectible> Collectibles { get { return _collectibles; } }
    
    List<Payload> _payloads = new List<Payload>();
    public List<Payload> Payloads { get { return _payloads; } }

    List<GameObject> _skulls = new List<GameObject>();
    public List<GameObject> Skulls { get { return _skulls; } }

    /// <summary>
    /// Waves left before SpawnWave adds a longer pause to the spawn delay.
    /// </summary>
    int _nextWavePause;

    /// <summary>
    /// Assigned in Awake; a later Awake on another GameManager replaces it.
    /// </summary>
    public static GameManager Instance { get; private set; }
    bool _isGameOver;
    public bool IsGameOver { get { return _isGameOver; } set { _isGameOver = value; } }

    

    /// <summary>
    /// Created from templateBarycenter on first access, so it exists even before Update first moves
    /// it to the soldiers' average position.
    /// </summary>
    public GameObject Barycenter {
        get {
            if( _barycenter == null ) {
                _barycenter = GameObject.Instantiate( templateBarycenter, Vector3.zero, Quaternion.identity );
            }

            return _barycenter;
        }
    }


    /// <summary>
    /// Created on first access, turned -90 degrees about Y; StartGame moves it back to the origin.
    /// </summary>
    public GameObject Cursor {
        get {
            if( _cursor == null ) {
                _cursor = GameObject.Instantiate( templateCursor, Vector3.zero, Quaternion.identity * Quaternion.Euler( 0, -90, 0 ) );
            }

            return _cursor;
        }
    }
    
    


    /// <summary>
    /// Builds an XZ rectangle centred on the origin from the ground's size. yMin holds the +z
    /// half-depth and yMax the -z one, so callers test z &lt; yMax + margin and z &gt; yMin -
    /// margin. Example: ground 100 wide and 60 deep gives xMin -50, xMax 50, yMin 30, yMax -30.
    /// </summary>
    public Rect GetPlayfieldBounds() {
        Rect bounds = new Rect();
        var b = ground.GetComponent<Renderer>().bounds;
        bounds.xMin = -b.size.x * 0.5f;
        bounds.xMax = b.size.x * 0.5f;
        bounds.yMin = b.size.z * 0.5f;
        bounds.yMax = -b.size.z * 0.5f;
        return bounds;
    }
    
    

    void Awake() {
        Instance = this;
        if (VIDEO_MODE) {
            Screen.SetResolution (608, 1080, true);
        }
    }

	// Use this for initialization
	void Start () {
        Application.targetFrameRate = 60;

        if (Instance.SCREENSHOT_MODE) {
            GameObject.Find("CanvasHUD").SetActive (false);
            // The Cursor property creates the cursor if StartGame has not made it yet.
            var renderers = Cursor.GetComponentsInChildren<Renderer>();
            for( int i = 0; i < renderers.Length; ++i ) {
                renderers[i].enabled = false;
            }
        }
        else if (Instance.VIDEO_MODE) {
            var renderers = Cursor.GetComponentsInChildren<Renderer>();
            for( int i = 0; i < renderers.Length; ++i ) {
                renderers[i].enabled = false;
            }
        }

        // Runs after any mode setup, so the initial spawn happens with the cursor already hidden.
        StartGame();
    }

    /// <summary>
    /// Places the warning arrow where the line from the screen centre to the target crosses the
    /// screen edge, then clamps it inside the safe area; the arrow is shown only while the target's
    /// screen point lies off-screen.
    /// </summary>
    void showWarning(GameObject m) {
        Vector3 screenPos = m.transform.position;
        var pos = Camera.main.WorldToScreenPoint( screenPos );

        float dx = pos.x - Screen.width * 0.5f;
        float dy = pos.y - Screen.height * 0.5f;

        // Slope of the centre-to-target line. Example on a 1000x2000 screen with dx 1500, dy 500:
        // a = 1/3, dy > 0 gives newY 1000 and newX 3000; that exceeds 500, so newX becomes 500 and
        // newY 166.7, which the shift below turns into (1000, 1166.7).
        float a = dy / dx;
        float newY;
        float newX;
        if( dy > 0 ) {
            newX = Screen.height * 0.5f / a;
            newY = Screen.height * 0.5f;
        }
        else {
            newX = -Screen.height * 0.5f / a;
            newY = -Screen.height * 0.5f;
        }

        if( dx > 0 ) {
            if( newX > Screen.width * 0.5f ) {
                newX = Screen.width * 0.5f;
                newY = Screen.width * 0.5f * a;
            }
        }
        else {
            if( newX < -Screen.width * 0.5f ) {
                newX = -Screen.width * 0.5f;
                newY = -Screen.width * 0.5f * a;
            }
        }

        // Converts from centre-relative offsets back to screen pixels.
        newX += Screen.width * 0.5f;
        newY += Screen.height * 0.5f;

        // Hides the arrow while the target projects inside the screen rectangle.
        if( dx > -Screen.width * 0.5 && dx < Screen.width * 0.5f && dy > -Screen.height * 0.5f && dy < Screen.height * 0.5f ) {
            _warning.SetActive( false );
        }
        else {
            _warning.SetActive( true );
        }

        // Half the arrow's size in screen pixels, using the parent's scale, so the clamp keeps the
        // whole image inside the safe area.
        float w = _warning.GetComponent<RectTransform>().rect.width * 0.5f * _warning.transform.parent.transform.localScale.x;
        float h = _warning.GetComponent<RectTransform>().rect.height * 0.5f * _warning.transform.parent.transform.localScale.y;

        var safe = Screen.safeArea;
        if( newX < safe.xMin + w ) {
            newX = safe.xMin + w;
        }
        if( newX > safe.xMax - w ) {
            newX = safe.xMax - w;
        }
        if( newY < safe.yMin + h ) {
            newY = safe.yMin + h;
        }
        if( newY > safe.yMax - h ) {
            newY = safe.yMax - h;
        }

        _timerWarning -= Time.deltaTime;
        if( _timerWarning <= 0 ) {
            _timerWarning = .05f;

            // The green channel tells which of the two colours is showing, so each tick swaps to
            // the other one.
            if( _warning.GetComponent<Image>().color.g == 0 ) {
                _warning.GetComponent<Image>().color = new Color( 255, 255, 0 );
            }
            else {
                _warning.GetComponent<Image>().color = new Color( 255, 0, 0 );
            }
        }

        _warning.transform.position = new Vector2( newX, newY );
    }


    public static bool logicRandomStop = false;

    /// <summary>
    /// Order each frame: game-over check, barycenter, warning arrow, wave timer, airdrop timer,
    /// then collectible pickup. Nothing runs once _isGameOver is set until StartGame clears it.
    /// </summary>
    void Update () {
        
        if( _isGameOver ) 
            return;

        // GameOver sets _isGameOver, so the next frame returns early; the rest of this frame still
        // runs.
        if( _soldiers.Count == 0 ) {
            GameOver();
        }

        if (_soldiers.Count > 0) {
            float x = 0;
            float z = 0;

            foreach( var s in _soldiers ) {
                x += s.transform.position.x;
                z += s.transform.position.z;
            }

            // Plain average of the soldiers' x and z; the barycenter's height is fixed at 1.
            x /= _soldiers.Count;
            z /= _soldiers.Count;

            Barycenter.transform.position = new Vector3(x, 1, z);
        }


        // SpawnWave sets _timerShowTarget to 1, so the arrow tracks the wave's closest mob for one
        // second after each wave.
        _timerShowTarget -= Time.deltaTime;
        if (_warningTarget != null && _timerShowTarget > 0) {
            showWarning(_warningTarget);
        } else {
            _warning.SetActive(false);
        }

        _timerSpawnMob -= Time.deltaTime;
        if( _timerSpawnMob <= 0 ) {
            SpawnWave();
        }

        airDropTimer -= Time.deltaTime;
        if( airDropTimer < 0 && (_collectibles.Count + _payloads.Count + Soldiers.Count) < Instance.MaxSoldiers ) {
            // After an accepted or rejected attempt, the base delay is redrawn as 14 to 21 s; a
            // rejection below then overrides it.
            airDropTimer = 14f + UnityEngine.Random.Range(0, 7f);
            var airdropRadius = templateAirDrop.GetComponent<CapsuleCollider>().radius;
            var cameraBounds = Camera.main.GetComponent<CameraController>().GetCameraBounds();
            Vector3 dropPos = new Vector3(0,0,0);
            // Random point inside the camera bounds, inset by the airdrop's radius so the whole
            // capsule is in view; z is drawn between the yMax and yMin edges.
            dropPos.x = UnityEngine.Random.Range(cameraBounds.xMin + airdropRadius, cameraBounds.xMax - airdropRadius);
            dropPos.z = UnityEngine.Random.Range(cameraBounds.yMax + airdropRadius, cameraBounds.yMin - airdropRadius);
            bool bDrop = true;
            // Rejects points within 10 units plus the radius of a playfield edge.
            float airDrpMargin = 10+ airdropRadius;
            if (dropPos.x < GetPlayfieldBounds().xMin + airDrpMargin
            || dropPos.x > GetPlayfieldBounds().xMax - airDrpMargin
            || dropPos.z < GetPlayfieldBounds().yMax + airDrpMargin
            || dropPos.z > GetPlayfieldBounds().yMin - airDrpMargin)
            {
                bDrop = false;
            }

            int mask = 1 << 12;
            mask |= 1 << 9;
            mask |= 1 << 10;
            RaycastHit hit;
            float airDropAngle = 0;
            // Casts four downward rays from 10 units above, at 0, 90, 180 and 270 degrees on the
            // capsule's radius; a hit on layers 12, 9 or 10 (the wall, ridge and cliff layers
            // named in SpawnWave) rejects the point.
            for (int i = 0; i < 4; i++) {
                Vector3 marginPos = dropPos;
                marginPos.y += 10;
                marginPos.x += Mathf.Cos(airDropAngle) * airdropRadius;
                marginPos.z += Mathf.Sin(airDropAngle) * airdropRadius;
                airDropAngle += (Mathf.PI * .5f);
                if( Physics.Raycast(marginPos, new Vector3(0, -1, 0), out hit, 20, mask) )
                {
                    bDrop = false;
                    break;
                }
            }
            
            float rayonSpawnAirdrop = 7;
            Vector3 fromBarycenterToAirdrop = (Barycenter.transform.position - dropPos);
            fromBarycenterToAirdrop.y = 0;
            // Also rejects points more than 7 units from the barycenter on the ground plane, so
            // drops land near the squad.
            if (fromBarycenterToAirdrop.sqrMagnitude > rayonSpawnAirdrop * rayonSpawnAirdrop) {
                bDrop = false;
            }

            if (bDrop) {
                var item = GameObject.Instantiate(templateAirDrop, dropPos, Quaternion.identity * Quaternion.Euler(0, 180, 0));
                _payloads.Add(item.GetComponent<Payload>());
                item.GetComponent<Payload>().init ();
            }else {
                // A rejected point is retried on the next frame with a new random position.
                airDropTimer = 0.001f;
            }
        }


        // Each collectible is applied to at most one soldier: the first whose capsule bounds
        // contain the collectible's position.
        foreach( var collectible in _collectibles ) {
            foreach( var soldier in _soldiers ) {
                if( soldier.GetComponent<CapsuleCollider>().bounds.Contains( collectible.transform.position ) ) {
                    collectible.GetComponent<Collectible>().applyEffect(soldier);
                    break;
                }
            }
        }
        
    }

    /// <summary>
    /// True only when more than 70% of soldiers are moving. Example: 3 of 4 moving is 0.75, true; 7
    /// of 10 is exactly 0.7, false.
    /// </summary>
    public bool AreSoldiersMoving() {
        if (Soldiers.Count > 0) {
            int total = (Soldiers.Count);
            int moving = 0;
            foreach (Soldier s in Soldiers) {
                if (s.IsMoving) {
                    moving++;
                }
            }
            if ((float)moving / total > 0.7f) {
                return true;
            } else {
                return false;
            }
        } else {
            return false;
        }
        
    }

    /// <summary>
    /// Picks the collectible type: 50% marine; otherwise medic with 55% minus 10% per existing
    /// medic (0% at three or more), else flammer. Example: with 2 medics the medic chance is 35% of
    /// the remaining half, 17.5% overall.
    /// </summary>
    public void createCollectible(Vector3 pos) {
        GameObject templateCollectible = null;

        // Integer arguments make this draw a whole number from 0 to 99, so r < 50 is exactly half.
        float r = UnityEngine.Random.Range(0, 100);
        if( r < 50 ) {
            templateCollectible = templateCollectibleMarine;
        }
        else {
            int nbMedics = 0;
            foreach( Soldier s in Soldiers ) {
                if( s.GetComponent<Medic>() ) {
                    nbMedics++;
                }
            }

            float chances = 55 - nbMedics * 10;
            if( nbMedics >= 3 ) {
                chances = 0;
            }

            float r2 = UnityEngine.Random.Range( 0, 100 );
            if( r2 < chances ) {
                templateCollectible = templateCollectibleMedic;
            }
            else {
                templateCollectible = templateCollectibleFlammer;
            }
        }

        // Every branch assigns a template, so this only skips spawning when that inspector field
        // is empty.
        if (templateCollectible) {
            GameObject collectible = GameObject.Instantiate (templateCollectible, Vector3.zero, Quaternion.identity);
            // Placed at ground height, keeping only the given x and z.
            collectible.transform.position = new Vector3 (pos.x, 0, pos.z);
            collectible.GetComponent<Collectible> ().init ();

            _collectibles.Add (collectible.GetComponent<Collectible>());
        }
    }

    /// <summary>
    /// Lays out nb units on a square grid of side ceil(sqrt(nb)) with 0.1 spacing, filling cells
    /// until nb are placed. Example: nb 5 gives size 3, nine cells, of which the first five are
    /// used. Each unit joins the soldier or mob list depending on which component it carries.
    /// </summary>
    public void SpawnUnits(int nb, Vector3 pos, GameObject unitTemplate) {
        int size = (int)Mathf.Ceil(Mathf.Sqrt(nb));
        int k = 0;

        float margin = .1f;
        var height = unitTemplate.GetComponent<CapsuleCollider>().height;
        for (int i = 0; i < size; ++i) {
            for (int j = 0; j < size; ++j) {
                if (k < nb) {
                    float x = pos.x + (i - 1) * margin  - size * .5f * margin;
                    float z = pos.z + (j - 1) * margin - size * .5f * margin;

                    // Half the capsule height so the unit's base rests at y 0.
                    var position = new Vector3(x, height * 0.5f, z);

                    GameObject soldier = GameObject.Instantiate(unitTemplate, position, Quaternion.identity * Quaternion.Euler (0,180,0));

                    if( soldier.GetComponent<Soldier>() ) {
                        _soldiers.Add( soldier.GetComponent<Soldier>() );
                    }
                    else if( soldier.GetComponent<Mob>() ) {
                        _mobs.Add( soldier.GetComponent<Mob>() );
                    }

                    k++;
                }
            }
        }
    }
    
    /// <summary>
    /// Chooses a spawn point just outside the camera view on one of four sides, rejects it near
    /// playfield edges or walls, then spawns the wave for the current difficulty step and picks the
    /// warning target.
    /// </summary>
    void SpawnWave() {
        Vector3 spawnOrigin = Barycenter.transform.position;
        var cameraBounds = Camera.main.GetComponent<CameraController>().GetCameraBounds();

        // spawn equitable sur les 4 bords
        spawnOrigin.y = 0;
        float spawnMargin = 10;

        // Each of the four sides has a 25% chance; points sit 10 units beyond that camera edge.
        float r = UnityEngine.Random.Range(0, 100);
        if (r < 25) {
            spawnOrigin.x = cameraBounds.xMin - spawnMargin;
            spawnOrigin.z = UnityEngine.Random.Range(cameraBounds.yMax - spawnMargin, cameraBounds.yMin + spawnMargin);
        } else if (r < 50) {
            spawnOrigin.x = cameraBounds.xMax + spawnMargin;
            spawnOrigin.z = UnityEngine.Random.Range(cameraBounds.yMax - spawnMargin, cameraBounds.yMin + spawnMargin);
        } else if (r < 75) {
            spawnOrigin.x = UnityEngine.Random.Range(cameraBounds.xMin - spawnMargin, cameraBounds.xMax + spawnMargin);
            spawnOrigin.z = cameraBounds.yMin + spawnMargin; 
        } else {
            spawnOrigin.x = UnityEngine.Random.Range(cameraBounds.xMin - spawnMargin, cameraBounds.xMax + spawnMargin);
            spawnOrigin.z = cameraBounds.yMax - spawnMargin; 
        }

        bool bSpawn = true;
        // Out of bounds check
        float minSpawnMargin = 10;
        // Same edge test as the airdrop, with a fixed 10-unit margin.
        if (spawnOrigin.x < GetPlayfieldBounds().xMin + minSpawnMargin
            || spawnOrigin.x > GetPlayfieldBounds().xMax - minSpawnMargin
            || spawnOrigin.z < GetPlayfieldBounds().yMax + minSpawnMargin
            || spawnOrigin.z > GetPlayfieldBounds().yMin - minSpawnMargin)
        {
            bSpawn = false;
        }

        // Check les murs
        int mask = 1 << 12;// wall
        mask |= 1 << 9; // ridge
        mask |= 1 << 10; // Cliff
        RaycastHit hit;
        float ang = 0; // around spawn pos
        // Radius of the four downward wall probes around the spawn point.
        float rayonForbiden = 4;
        for (int i = 0; i < 4; i++) {
            Vector3 marginPos = spawnOrigin;
            marginPos.y += 10;
            marginPos.x += Mathf.Cos(ang) * rayonForbiden;
            marginPos.z += Mathf.Sin(ang) * rayonForbiden;
            ang += (Mathf.PI * .5f);
            if( Physics.Raycast(marginPos, new Vector3(0, -1, 0), out hit, 20, mask) )
            {
                bSpawn = false;
                break;
            }
        }

        if( bSpawn ) {
            // Every 5 to 7 waves (integer Range excludes 8), a 4- or 5-second pause is added. The
            // base delay between waves is 4.5 to 7 s.
            _nextWavePause--;
            float pauseTimer = 0;
            if( _nextWavePause <= 0 ) {
                _nextWavePause = UnityEngine.Random.Range(5, 8);
                pauseTimer = UnityEngine.Random.Range(4,6);
            }
            _timerSpawnMob = 4.5f + UnityEngine.Random.Range(0, 2.5f) + pauseTimer;

            int nbWavePerStep = 5;
            // Step = floor((waves + 3) / 5) + 1. Waves 0 and 1 use step 1, waves 2 to 6 step 2,
            // waves 7 to 11 step 3, so each later step lasts five waves.
            int stepWave = (int)Mathf.Floor((_nbWaveSpawed + (nbWavePerStep-2))/ nbWavePerStep)+1;
            List<WaveManager.GroupUnit> waves = WaveManager.Instance.GetWave(stepWave);
            float bestDistSoldierMobSpawn = float.PositiveInfinity;
            foreach (WaveManager.GroupUnit w in waves ) {
                GameObject template = null;
                switch (w.type) {
                    case Mob.MobType.GLING:
                    template = templateZergling;
                    break;
                    case Mob.MobType.QUEEN:
                    template = templateQueen;
                    break;
                    case Mob.MobType.TOAD:
                    template = templateToad;
                    break;
                    default:
                    break;
                }
                if (template) {
                    SpawnUnits(w.nb, spawnOrigin, template);

                    // The last mob in the list is the last one this group added; the group whose
                    // last mob is nearest the barycenter becomes the warning target.
                    Vector3 fromSoldierToMob = Barycenter.transform.position - _mobs[_mobs.Count-1].transform.position;
                    fromSoldierToMob.y = 0;
                    float dist = fromSoldierToMob.sqrMagnitude;
                    if (dist < bestDistSoldierMobSpawn) {
                        bestDistSoldierMobSpawn = dist;
                        _warningTarget = _mobs[_mobs.Count-1].gameObject;
                    }
                }

            }

            _timerShowTarget = 1;
            _nbWaveSpawed++;
        } else {
            // A rejected spawn point is retried on the next frame.
            _timerSpawnMob = 0.001f;
        }
    }

    float _timerShowTarget;

    GameObject _warningTarget;

    
    /// <summary>
    /// Clears the previous round, resets the HUD and score, and spawns four marines at the origin
    /// with the first wave after 1 s and the first airdrop after 7 to 10.5 s. RestartGame calls it
    /// again after GameOver.
    /// </summary>
    void StartGame() {
        // Walks down by index so the loop stays valid if InstantDie removes the entry from its
        // list.
        for(int i = _mobs.Count-1; i >= 0; --i) {
            _mobs[i].InstantDie();
        }

        for(int i = _payloads.Count-1; i >= 0; --i) {
            _payloads[i].InstantDie();
        }

        for(int i = _collectibles.Count-1; i >= 0; --i) {
            _collectibles[i].InstantDie();
        }
        _gameOver.SetActive( false );
        _score.SetActive( false );
        _bestScore.SetActive( false );
        _restartBtn.SetActive( false );
        _littleScore.SetActive( true );

        // GetInt returns 0 when no best score has been saved.
        float bestScore = PlayerPrefs.GetInt( "BestScore" );
        _littleBestScore.GetComponent<Text>().text = "Best " + bestScore;
        _littleBestScore.SetActive( true );

        ResetScore();

        SpawnUnits(4, new Vector3( 0, 0, 0 ), templateMarines);
        _timerSpawnMob = 1;
        airDropTimer = 7f + UnityEngine.Random.Range(0, 3.5f);
        _nbWaveSpawed = 0;

        Cursor.transform.position = new Vector3( 0, 0, 0 );

        _isGameOver = false;

        GameAnalytics.NewProgressionEvent( GAProgressionStatus.Start, "world01" );
        _warningTarget = null;

        for(int i = _skulls.Count-1; i >= 0; --i) {
            Destroy(_skulls[i]);
            _skulls.RemoveAt(i);
        }

        // The first long pause comes after 9 to 11 waves.
        _nextWavePause = UnityEngine.Random.Range(9, 12);
    }
    
    /// <summary>
    /// Saves the score as best when it is higher, swaps the small HUD labels for the game-over
    /// panel and sends the completion event with the final score.
    /// </summary>
    void GameOver() {
        int bestScore = PlayerPrefs.GetInt( "BestScore" );
        if( _totalScore > bestScore ) {
            PlayerPrefs.SetInt( "BestScore", _totalScore );
        }

        _isGameOver = true;
        _littleScore.SetActive( false );
        _littleBestScore.SetActive( false );
        _gameOver.SetActive( true );
        _score.SetActive( true );
        bestScore = PlayerPrefs.GetInt( "BestScore" );
        // The best-score label stays hidden while the saved best is 0.
        if( bestScore > 0 ) {
            _bestScore.GetComponent<Text>().text = "Best " + bestScore;
            _bestScore.SetActive( true );
        }
        _restartBtn.SetActive( true );

        GameAnalytics.NewProgressionEvent( GAProgressionStatus.Complete, "world01", _totalScore );

        Resources.UnloadUnusedAssets();

    }
    
    public void RestartGame() {
        StartGame();
    }

    /// <summary>
    /// Zeroes the score and rewrites both the in-game and the game-over labels.
    /// </summary>
    public void ResetScore() {
        _totalScore = 0;
        _littleScore.GetComponent<Text>().text = string.Empty + _totalScore;
        _score.GetComponent<Text>().text = string.Empty + _totalScore;

    }
    /// <summary>
    /// Adds to the score and refreshes both labels at once, so the game-over panel already shows
    /// the final value.
    /// </summary>
    public void AddScore(int value) {
        _totalScore += value;
        _littleScore.GetComponent<Text>().text = string.Empty + _totalScore;
        _score.GetComponent<Text>().text = string.Empty + _totalScore;

    }

    /// <summary>
    /// Counted down in Update; StartGame sets the first delay.
    /// </summary>
    float airDropTimer;
}

public static class IALogic {
    /// <summary>
    /// Returns the nearest targetable entry on the XZ plane, or null if none qualifies. A range of
    /// 0 means no limit; otherwise both capsule radii are added. Example: range 5 with radii 0.5
    /// and 1 allows a squared distance up to 42.25.
    /// </summary>
    public static IDamageable FindNearest<T>(IDamageable from, IEnumerable<T> list, float range = 0f) where T : IDamageable {
        float nearestDist = Mathf.Infinity;
        IDamageable nearest = null;

        foreach (T i in list)
        {
            if (i.Targetable)
            {
                Vector3 delta = i.transform.position - from.transform.position;
                delta.y = 0;
                float sqrDist = delta.sqrMagnitude;

                float fromCapsuleRadius = from.CapsuleRadius;
                float otherCapsuleRadius = i.CapsuleRadius;

                float fromRadiusExtended = range + fromCapsuleRadius + otherCapsuleRadius;
                if (range > 0 && sqrDist > fromRadiusExtended * fromRadiusExtended)
                {
                    continue;
                }

                if (sqrDist < nearestDist)
                {
                    nearestDist = sqrDist;
                    nearest = i;
                }
            }
        }
        return nearest;
    }

    /// <summary>
    /// Like FindNearest, but skips `from` itself and any entry already at full health, so it
    /// returns the nearest hurt target.
    /// </summary>
    public static IDamageable FindNearestHurt<T>(IDamageable from, IEnumerable<T> list, float range) where T : IDamageable {
        float nearestDist = Mathf.Infinity;
        IDamageable nearest = null;

        foreach (T i in list)
        {
            if (i.Targetable && (object)i != (object)from)
            {
                if (i.Targetable)
                {
                    Vector3 delta = i.transform.position - from.transform.position;
                    delta.y = 0;
                    float sqrDist = delta.sqrMagnitude;

                    float fromCapsuleRadius = from.CapsuleRadius;
                    float otherCapsuleRadius = i.CapsuleRadius;

                    float fromRadiusExtended = range + fromCapsuleRadius + otherCapsuleRadius;
                    if (range > 0 && sqrDist > fromRadiusExtended * fromRadiusExtended)
                    {
                        continue;
                    }

                    if (sqrDist < nearestDist && i.CurrentPv < i.PvMax)
                    {
                        nearestDist = sqrDist;
                        nearest = i;
                    }
                }
            }
        }

        return nearest;
    }

    /// <summary>
    /// Collects every targetable entry within the same extended range and returns one chosen
    /// uniformly, or null when none is in range.
    /// </summary>
    public static IDamageable FindRandom<T>(IDamageable from, IEnumerable<T> list, float range) where T : IDamageable
    {
        IDamageable random = null;

        List<IDamageable> correctTargets = new List<IDamageable>();

        foreach (T i in list)
        {
            if (i.Targetable)
            {
                Vector3 delta = i.transform.position - from.transform.position;
                delta.y = 0;
                float sqrDist = delta.sqrMagnitude;

                float fromCapsuleRadius = from.CapsuleRadius;
                float otherCapsuleRadius = i.CapsuleRadius;

                float fromRadiusExtended = range + fromCapsuleRadius + otherCapsuleRadius;
                if (range > 0 && sqrDist > fromRadiusExtended * fromRadiusExtended)
                {
                    continue;
                }

                correctTargets.Add(i);
            }
        }

        if (correctTargets.Count > 0)
        {
            random = correctTargets[UnityEngine.Random.Range(0, correctTargets.Count)];
        }

        return random;
    }
}
