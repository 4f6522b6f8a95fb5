/*
 * Runs a Unity match between block-built ships. It moves the game through the menu, player select,
 * battle, round reset and post-battle states held in GameState, and spawns player cores and blocks
 * from ObjectPoolManager pools. StartGame generates the level and starts the BlockSpawner
 * coroutine. BlockDestroyed counts lost cores; once one or none remain, OneWinToRuleThemall awards
 * the round, and ResetRound, SlowWin and Restart then either show the post-battle screen or
 * rebuild the round through ResetupGame. Update frames the live ships with the camera during
 * battle. Awake sizes every per-player array for four slots, and Start builds the pools that all
 * spawning relies on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using fentevo.Blockships.Behaviors;
using fentevo.Blockships.Data;
using fentevo.Blockships.Entities;
using fentevo.Blockships.Utils;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace fentevo.Blockships.Controllers
{
    [Prefab("GameController", true)]
    public class GameController : Singleton<GameController>
    {
        public GameObject Countdown;
        [SerializeField]
        public bool PowerFlashWholeShip = true;
        //ObjectPools
        public GameObject PooledExplosion;
        public GameObject PooledPlayerExplosion;
        public GameObject PooledGreyBlock;
        public GameObject PooledBullet;
        public GameObject PooledBulletSparks;
        public GameObject PooledSpawner;
        public GameObject PooledLightning;

        //Game Variables
        public float IdleTimeout;
        public float GameLength;
        public PlayerShip[] BiggestShips;
        public AudioMixer MainMixer;
        public Camera MainCamera;

        public GameHUD HUD;
        public Bounds PlayerBoundingBox;
        //Player Variables
        public bool DebugLogging = true;
        /// <summary>
        /// Count of selected slots. AddPlayer raises it, RemovePlayer lowers it, and PlayerSelect
        /// and StartMenu set it to zero. StartGame and Restart copy it into AliveCores.
        /// </summary>
        int NumberOfPlayers;
        public bool[] ActivePlayers;
        public string[] PlayerInputs;
        public Core[] PlayerCores;
        /// <summary>
        /// One pooled core object per slot, indexed 0 to 3. An entry stays after its core dies, so
        /// InstantiatePlayer can hand it back to the pool and respawn it.
        /// </summary>
        GameObject[] _players;
        public GameObject[] PlayerSpawns;
        public Assets.Scripts.Data.PlayerData[] PlayerData;
        public GameState GameState;
        public int Seed;
        public Camera GameCam;
        public GameObject Level;
        public Bounds GameWorld;
        public int RoundWinCondition;
        public GameObject postBattle;
        public bool[] PlayersReady = new bool[4];
        bool[] flashingPower = new bool[4];
        public static float CrushVelocity = 5f;
     
        //BlockSpawner
        public float BlockSpawnRate;
        public float BlockSpawnMax;
        public GameObject[] Blocks;
        /// <summary>
        /// Parallel to Blocks: entry i is how many Blocks[i] InstantiateTrainingBlocks places near
        /// a player's spawn. NumberOfBlocks below is likewise parallel to Blocks and is read by
        /// GenerateLevel, so both arrays must be at least as long as Blocks.
        /// </summary>
        public int[] TrainingBlocks;
        public int[] NumberOfBlocks;
        /// <summary>
        /// Holds each block spawned directly by SpawnNewBlock or InstantiateTrainingBlocks.
        /// BlockDestroyed removes entries and DestroyBlocks empties the list. BlockSpawner uses its
        /// count minus ConnectedBlocks as the number of free blocks.
        /// </summary>
        public List<GameObject> BlocksInPlay;   
        /// <summary>
        /// Subtracted from BlocksInPlay.Count in BlockSpawner. ResetPlayerData and Restart set it
        /// back to zero; nothing else in this class writes it.
        /// </summary>
        public int ConnectedBlocks
        {
            get;
            set;
        }

        public GameObject PlayerSelectScreen;
        public GameObject MainMenu;

        //GameController variables
        public int AliveCores;
        /// <summary>
        /// Record of every BlockDestroyed event. StartGame and GenerateLevel start a new list, so
        /// it only covers the current round.
        /// </summary>
        List<BlockDestroyed> _blocksDestroyed;
        /// <summary>
        /// Per-slot list of training blocks. An entry is null until InstantiateTrainingBlocks or
        /// InitTrainingBlocks creates it, and DestroyTrainingBlocks sets it back to null.
        /// </summary>
        List<GameObject>[] TrainingBlockLists;

        /// <summary>
        /// Upper limit on the camera's orthographic size, set in ResetFollowCam to LevelOrthMax() +
        /// 1. While it is still 0, CalculateTargetOrthagraphicSize can return no more than 0.
        /// </summary>
        public float OrthMax = 0;
        /// <summary>
        /// Hor and Vor keep the last half-sizes computed by CalculateTargetOrthagraphicSize. Hor is
        /// already divided by the camera aspect.
        /// </summary>
        public float Hor = 0;
        public float Vor = 0;
        public float Margin = 0f;
        public float MaxH = 12;
        public float MaxV = 6;

        /// <summary>
        /// Guard for BlockSpawner. GenerateLevel starts that coroutine every round, and a copy
        /// started while another is still looping ends at once.
        /// </summary>
        private bool BlockSpawnerActive;

        /// <summary>
        /// Runs before Start, so the arrays are ready before any pool or HUD work. The camera's pan
        /// limits are half the Level rect plus 2: a 40x20 level gives XMax 22 and YMax 12.
        /// </summary>
        public void Awake()
        {
            Cursor.lockState = CursorLockMode.Locked;
            Level = GameObject.Find("Level");
            // Bounds is a struct, so the camera receives a copy. ResetFollowCam assigns it again
            // after GameWorld has grown.
            MainCamera.GetComponent<CameraController>().GameWorld = GameWorld;
            MainCamera.GetComponent<CameraController>().YMax = 2 + Level.GetComponent<RectTransform>().sizeDelta.y/2;
            MainCamera.GetComponent<CameraController>().XMax = 2 + Level.GetComponent<RectTransform>().sizeDelta.x/2;
            _players = new GameObject[4];
            PlayerInputs = new string[4];
            BlocksInPlay = new List<GameObject>();
            GameState = GameState.Empty;
            TrainingBlockLists = new List<GameObject>[4];
            ActivePlayers = new bool[4];
            PlayerData = new Assets.Scripts.Data.PlayerData[4];
            for (int i = 0; i < 4; i++)
            {
                PlayerData[i] = new Assets.Scripts.Data.PlayerData(i);
            }
            
        }

        /// <summary>
        /// Slot numbers outside 0 to 3 return null.
        /// </summary>
        public Core GetPlayer(int playerNumber)
        {
            if(playerNumber >=0 && playerNumber < _players.Length){
                return _players[playerNumber].GetComponent<Core>();
            }
            return null;
        }

        /// <summary>
        /// New arrays reset round wins, kills and biggest ships for all four slots. StartGame calls
        /// this both before and after GenerateLevel.
        /// </summary>
        void ResetPlayerData()
        {
            ConnectedBlocks = 0;
            PlayerData = new Assets.Scripts.Data.PlayerData[4];
            BiggestShips = new PlayerShip[4];
            for(int i = 0; i < PlayerData.Length; i++){
                PlayerData[i] = new Assets.Scripts.Data.PlayerData(i);
            }
        }

        void Start()
        { 
            Debug.Log("Any other platform");
            BiggestShips = new PlayerShip[4];
            _blocksDestroyed = new List<BlockDestroyed>();
            HUD = GameObject.Find("Player HUD").GetComponent<GameHUD>();
            // Pools are built here instead of in Awake. Any SpawnObject call made before Start has
            // run has no pool to draw from.
            CreateObjectPools();
        }

        /// <summary>
        /// Each prefab gets its own pool. Later spawns look the pool up by the prefab's name
        /// string, as in SpawnObject(PlayerCores[i].gameObject.name, ...), so the names in
        /// PlayerCores and Blocks are the keys.
        /// </summary>
        void CreateObjectPools()
        {
            foreach (var ship in PlayerCores)
            {
                ObjectPoolManager.Instance.CreatePool(ship.gameObject, 2, 4);
            }
            ObjectPoolManager.Instance.CreatePool(PooledExplosion, 100, 100000, true);
            ObjectPoolManager.Instance.CreatePool(PooledGreyBlock, 100, 1000);
            ObjectPoolManager.Instance.CreatePool(PooledBullet, 100, 1000);
            ObjectPoolManager.Instance.CreatePool(PooledBulletSparks, 100, 1000);
            ObjectPoolManager.Instance.CreatePool(PooledSpawner, 50, 1000);
            ObjectPoolManager.Instance.CreatePool(PooledPlayerExplosion, 8, 8);
            ObjectPoolManager.Instance.CreatePool(PooledLightning, 50, 100);

            foreach (var block in Blocks)
            {
                ObjectPoolManager.Instance.CreatePool(block, 50, 1000);
            }
        }

        /// <summary>
        /// Encapsulate only ever grows GameWorld, so it ends up covering the four world corners of
        /// the Level rect plus whatever area it held before. Example for OrthMax: a 32x18 level at
        /// aspect 16/9 gives max(9, 9) = 9, and adding 1 makes 10.
        /// </summary>
        public void ResetFollowCam()
        {
            HUD.gameObject.SetActive(true);
            var cornersarr = new Vector3[] { new Vector3(), new Vector3(), new Vector3(), new Vector3() };

            Level = GameObject.Find("Level");
            Level.GetComponent<RectTransform>().GetWorldCorners(cornersarr);
            foreach (var vector in cornersarr)
            {
                GameWorld.Encapsulate(vector);
            }
            OrthMax = LevelOrthMax();
            OrthMax++;
            UpdatePlayerBoundingBox();
            MainCamera.GetComponent<CameraController>().GameWorld = GameWorld;
        }

        public void StartGame()
        {
            // The tick count is cast to int, which keeps only its low 32 bits. That is enough to
            // give a different seed for each game.
            Random.seed = (int)DateTime.Now.Ticks;
            ResetPlayerData();
            _blocksDestroyed = new List<BlockDestroyed>();
            AliveCores = NumberOfPlayers;
            // Guns left over from training blocks lose their Tutorial animation flag once the real
            // battle begins.
            foreach (var block in BlocksInPlay)
            {
                Gun gun = block.GetComponent<Gun>();
                if(gun)
                    gun.GetComponent<Animator>().SetBool("Tutorial", false);
            }
            // The state must be Battle before GenerateLevel, because the BlockSpawner loop it
            // starts only runs while GameState is Battle.
            GameState = GameState.Battle;
            GenerateLevel();
            ResetPlayerData();
            GetComponent<AudioSource>().Play();

        }


        /// <summary>
        /// Clears all selected slots, frames the level and enters PlayerSelect. AddPlayer and
        /// RemovePlayer only change anything in that state.
        /// </summary>
        public void PlayerSelect()
        {
            NumberOfPlayers = 0;
            for(int p = 0; p<ActivePlayers.Length;p++){
                ActivePlayers[p] = false;
            }
            ResetFollowCam();
            MainMenu.SetActive(false);
            GameState = GameState.PlayerSelect;
            PlayerSelectScreen.SetActive(true);
        }

        public void DestroyPlayer(int i)
        {
            // A killer id of -1 is used across this class for deaths not caused by a player.
            // BlockDestroyed gives no kill credit for negative ids.
            _players[i].GetComponent<Health>().Die(-1);
        }

        /// <summary>
        /// Handles three cases. A slot holding an inactive object returns it to the pool and spawns
        /// a new one. An empty slot spawns a new one. A slot whose core is still active is left
        /// alone. A negative id throws a UnityException.
        /// </summary>
        public void InstantiatePlayer(int i)
        {
            if (i < 0 || i > PlayerCores.Length)
            {
                throw new UnityException($"PLayer ID out of range {i}>{PlayerCores.Length} ");
            }
            if (_players[i] != null && !_players[i].activeSelf)
            {
                ObjectPoolManager.Instance.DeSpawnObject(_players[i]);
                _players[i] = ObjectPoolManager.Instance.SpawnObject(PlayerCores[i].gameObject.name,
                    PlayerSpawns[i].transform.position, PlayerSpawns[i].transform.rotation);
                _players[i].GetComponent<CoreController>().SetPlayer(i);
            }
            else if(_players[i] == null)
            {
                _players[i] = ObjectPoolManager.Instance.SpawnObject(PlayerCores[i].gameObject.name,
                    PlayerSpawns[i].transform.position, PlayerSpawns[i].transform.rotation);
                _players[i].GetComponent<CoreController>().SetPlayer(i);
                
            }
        }
        void InstantiatePlayers()
        {
            // A mismatch is only logged. The loop below still visits all four slots.
            if (PlayerSpawns.Length < NumberOfPlayers || PlayerCores.Length < NumberOfPlayers)
            {
                Debug.LogError("Incorrect number of players(" + NumberOfPlayers + ")/spawns(" + PlayerSpawns.Length + ")/models(" + PlayerCores.Length + ")");
            }
            // Logging is forced on for the spawn loop and then forced off, so DebugLogging is
            // false afterwards whatever it was set to before.
            Singleton<GameController>.Instance.DebugLogging = true;
            for (int i = 0; i < 4; i++)
            {
                if (Singleton<GameController>.Instance.DebugLogging) Debug.Log("Spawning " + i);
                if (ActivePlayers[i])
                {
                    if (Singleton<GameController>.Instance.DebugLogging) Debug.Log("Yes");
                    InstantiatePlayer(i);
                }
                else
                {
                    if (Singleton<GameController>.Instance.DebugLogging) Debug.Log("No");

                }
            }
            Singleton<GameController>.Instance.DebugLogging = false;

        }


        void CountdownInstantiatePlayers()
        {
            StartCoroutine(_delayInstantiatePlayers());
        }
        /// <summary>
        /// Player input is switched off for the 2.8 second countdown, so the ships cannot move
        /// until the Countdown object hides again.
        /// </summary>
        IEnumerator _delayInstantiatePlayers()
        {
            InstantiatePlayers();
            for (int i = 0; i < 4; i++)
            {
                if(ActivePlayers[i])
                    _players[i].GetComponent<PlayerController>().enabled = false;
            }


            Countdown.SetActive(true);
            yield return new WaitForSeconds(2.8f);
            Countdown.SetActive(false);
            for (int i = 0; i < 4; i++)
            {
                if (ActivePlayers[i])
                    _players[i].GetComponent<PlayerController>().enabled = true;
            }
        }

        IEnumerator _disableCountdown()
        {
            yield return new WaitForSeconds(1f);
            Countdown.SetActive(false);
        }

        /// <summary>
        /// Music stops only if a battle was running. Then the crusher is undone, every existing
        /// core dies, all blocks are cleared and the main menu is shown.
        /// </summary>
        public void StartMenu()
        {
            if (GameState == GameState.Battle)
            {
                GetComponent<AudioSource>().Stop();
            }
            if (LevelCrusher.Instance.enabled)
            {
                LevelCrusher.Instance.Uncrush();
            }
            HUD.Reset();
            HUD.enabled = false;
            MainCamera.GetComponent<CameraController>().Reset();
            if (GameState == GameState.PlayerSelect)
            {
                PlayerSelectScreen.SetActive(false);
            }
            GameState = GameState.StartMenu;
            foreach (var player in _players) //Destroying players in scene
            {
                if(player != null)
                player.GetComponent<Health>().Die(-1);
            }
            NumberOfPlayers = 0;
            DestroyBlocks(); // destroying blocks in scene
            MainMenu.SetActive(true);
        }

        GameObject RandomBlock()
        {
            // The int overload of Random.Range excludes the upper bound, so only Blocks[0] to
            // Blocks[2] are picked. Blocks must therefore hold at least three prefabs.
            return Blocks[Random.Range(0, 3)];
        }

        Vector3 RandomPosition()
        {
            // The position is drawn from GameWorld's extents around the origin, not around
            // GameWorld.center, with z fixed at 0. Extents of (16, 9) give x in [-16, 16] and y in
            // [-9, 9].
            var position = new Vector3(Random.Range(GameWorld.extents.x * -1f, GameWorld.extents.x), Random.Range(-1f * GameWorld.extents.y, GameWorld.extents.y), 0);
            return position;
        }

        Quaternion RandomRotation()
        {
            // The int overload yields whole degrees from 0 to 359.
            var rotation = Quaternion.Euler(0f, 0f, Random.Range(0, 360));
            return rotation;
        }

        //Block Maker
        void GenerateLevel()
        {
            _blocksDestroyed = new List<BlockDestroyed>();
            for (int i = 0; i < Blocks.Length; i++)
            {
                for (int j = 0; j < NumberOfBlocks[i]; j++)
                {
                    SpawnNewBlock(Blocks[i], RandomPosition(), RandomRotation());
                }
            }
            StartCoroutine(BlockSpawner(BlockSpawnRate));
        }

        public GameObject SpawnNewBlock(string blockPrefab, Vector3 position, Quaternion rotation)
        {
            BlocksInPlay.Add(ObjectPoolManager.Instance.SpawnObject(blockPrefab, position, rotation));
            // Returns the object just added, which is the last item in BlocksInPlay.
            return BlocksInPlay.Last<GameObject>();
        }

        public void SpawnNewBlock(GameObject blockPrefab, Vector3 position, Quaternion rotation)
        {
            SpawnNewBlock(blockPrefab.name, position, rotation);
        }

        /// <summary>
        /// Spawns a pooled Spawner at the position and gives it the block's prefab name. The
        /// Spawner creates the block later, and this method does not add it to BlocksInPlay.
        /// </summary>
        public void SpawnerSpawnNewBlock(string blockPrefab, Vector3 position, Quaternion rotation)
        {
            GameObject spawner = ObjectPoolManager.Instance.SpawnObject(PooledSpawner.name, position, rotation);
            spawner.GetComponent<Spawner>().ToSpawn = blockPrefab;
        }

        public void SpawnerSpawnNewBlock(GameObject blockPrefab, Vector3 position, Quaternion rotation)
        {
            SpawnerSpawnNewBlock(blockPrefab.name, position, rotation);
        }

        /// <summary>
        /// Same as SpawnerSpawnNewBlock, but also passes a callback that the Spawner is given to
        /// report the block it spawns.
        /// </summary>
        public void SpawnerReturnBlock(string blockPrefab, Vector3 position, Quaternion rotation, Action<GameObject> spawnComplete)
        {
            GameObject spawner = ObjectPoolManager.Instance.SpawnObject(PooledSpawner.name, position, rotation);
            spawner.GetComponent<Spawner>().ToSpawn = blockPrefab;
            spawner.GetComponent<Spawner>().SpawnComplete = spawnComplete;
        }

        public void SpawnerReturnBlock(GameObject blockPrefab, Vector3 position, Quaternion rotation, Action<GameObject> spawnComplete)
        {
            SpawnerReturnBlock(blockPrefab.name, position, rotation, spawnComplete);
        }

        /// <summary>
        /// Orthographic size is half the visible height, so half the level width is divided by the
        /// aspect to get the size needed to fit it. The larger of the two values fits the whole
        /// level.
        /// </summary>
        public float LevelOrthMax()
        {
            float width = 0.5f * Level.GetComponent<RectTransform>().sizeDelta.x / MainCamera.aspect;
            float height = 0.5f * Level.GetComponent<RectTransform>().sizeDelta.y;
            return width > height ? width : height;
        }

        /// <summary>
        /// Example: box extents (8, 3), aspect 2 and Margin 1 give Hor 4 and Vor 3. The larger plus
        /// the margin is 5, the second check keeps 5, and the result is min(5, OrthMax).
        /// </summary>
        public float CalculateTargetOrthagraphicSize()
        {
            Hor = PlayerBoundingBox.extents.x / MainCamera.aspect;
            Vor = PlayerBoundingBox.extents.y;
            var tempOrth = Hor > Vor ? Hor + Margin : Vor + Margin;
            var newOrth = tempOrth > Vor ? tempOrth : Vor + Margin;

            return newOrth < OrthMax ? newOrth : OrthMax;
        }

        /// <summary>
        /// The first spawned core in slot order starts the box. Its ShipBounds center is moved by
        /// one second of its velocity and written back before the copy. The other spawned cores are
        /// added without that shift. If no core is spawned, i ends past the array and the box keeps
        /// its previous value.
        /// </summary>
        public void UpdatePlayerBoundingBox()
        {
            int i = 0;
            for (; i < _players.Length; i++)
            {
                if (_players[i] != null && _players[i].GetComponent<PooledObject>().Spawned)
                {
                    _players[i].GetComponent<Core>().ShipBounds.center += (Vector3)_players[i].GetComponent<Rigidbody2D>().velocity * 1f;
                    PlayerBoundingBox = _players[i].GetComponent<Core>().ShipBounds;
                    break;
                }
            }
            // Moves past the slot that started the box, so the second loop does not add it again.
            i++;
            for (; i < _players.Length; i++)
            {
                if (_players[i] != null && _players[i].GetComponent<PooledObject>().Spawned)
                {
                    PlayerBoundingBox.Encapsulate(_players[i].GetComponent<Core>().ShipBounds);
                }
            }
        }

        public void Update()
        {
            // Camera tracking also runs during BattleReset, so the camera keeps framing ships
            // during the pause between rounds. The camera sits at z = -20.
            if (_players.Length > 0 && (GameState == GameState.Battle || GameState == GameState.BattleReset))
            {   
                UpdatePlayerBoundingBox();
                MainCamera.GetComponent<CameraController>().TargetOrthagraphicSize = CalculateTargetOrthagraphicSize();
                MainCamera.GetComponent<CameraController>().TargetCameraPos = new Vector3(PlayerBoundingBox.center.x, PlayerBoundingBox.center.y, -20f);
            }
            else
            {
                MainCamera.GetComponent<CameraController>().TargetOrthagraphicSize = 5;
            }
        }

        /// <summary>
        /// Scans slots in index order, so if two players reach the target together the lower slot
        /// wins. Returns -1 when nobody has enough round wins.
        /// </summary>
        int CheckWinCondition()
        {
            for(int i = 0; i < PlayerData.Length; i++)
            {
                if(PlayerData[i].RoundWins >= RoundWinCondition)
                {
                    if (Singleton<GameController>.Instance.DebugLogging) Debug.Log("PLAYER " + (i+1) + " WINS");
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Return codes: 0 means the game is not in PlayerSelect, -1 means the slot is out of
        /// range, 1 means the slot was newly added, and 2 means it was already active.
        /// </summary>
        public int AddPlayer(int player)
        {
            if(this.GameState == GameState.PlayerSelect)
            {
                if(player < 0 || player >= ActivePlayers.Length)
                {
                    return -1;
                }
                if (!ActivePlayers[player])
                {
                    NumberOfPlayers++;
                    ActivePlayers[player] = true;
                    return 1;
                }
                else
                {
                    return 2;
                }
            }
            else 
            {
                return 0;
            }
        }

        /// <summary>
        /// Removing an active slot also kills its core and its training blocks. The method returns
        /// false only when the slot was inactive and no players remain. Outside PlayerSelect it
        /// changes nothing and returns true.
        /// </summary>
        public bool RemovePlayer(int player)
        {
            if (this.GameState == GameState.PlayerSelect)
            {
                if (ActivePlayers[player])
                {
                    NumberOfPlayers--;
                    ActivePlayers[player] = false;
                    DestroyPlayer(player);
                    DestroyTrainingBlocks(player);
                }
                else if(NumberOfPlayers == 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// BattleReset ends the BlockSpawner loop while keeping camera tracking on. Clearing oneWin
        /// lets the next round award a win again.
        /// </summary>
        void ResetRound(int winner)
        {
            GameState = GameState.BattleReset;
            oneWin = false;

            // Loops over a copy because BlockDestroyed removes entries from BlocksInPlay. Only
            // blocks whose CorePlayer differs from the winner die.
            foreach (var block in BlocksInPlay.ToList())
            {
                if (block && block.GetComponent<Block>().CorePlayer != winner)
                {
                    block.GetComponent<Health>().Die(-1);
                }
            }
            StartCoroutine(SlowWin(winner));
        }

        public void DestroyBlocks()
        {
            foreach (var block in BlocksInPlay.ToList())
            {
                if (block)
                {
                    block.GetComponent<Health>().Die(-1);
                }
            }
            // Empties the list even of entries whose objects were already destroyed and so were
            // skipped above.
            BlocksInPlay.RemoveAll(item => true);
        }

        //Restarting
        IEnumerator SlowWin(int winner)
        {
            if (LevelCrusher.Instance.enabled)
            {
                LevelCrusher.Instance.Uncrush();
            }

            if (Singleton<GameController>.Instance.DebugLogging) Debug.Log("SlowWin " + winner);

            yield return new WaitForSeconds(3f);
            if (winner >= 0 && winner <= _players.Length)
            {
                HUD.UpdateScore(_players[winner].GetComponent<Core>().PlayerId, PlayerData[_players[winner].GetComponent<Core>().PlayerId].RoundWins, _players[winner]);
            }

            foreach (var pl in _players)
            {
                if (pl != null && pl.GetComponent<PooledObject>().Spawned)
                {
                    pl.GetComponent<Core>().PowerFail();
                    pl.GetComponent<Health>().Die(-1);
                }
            }

            yield return new WaitForSeconds(1f);


            DestroyBlocks();

            Restart();
        }

        void Restart()
        {
            ConnectedBlocks = 0;
            // Decides whether the match is over. If it is, music pauses and the post-battle screen
            // opens. If not, the state goes back to Battle and AliveCores is refilled before
            // ResetupGame runs.
            if (CheckWinCondition() != -1)
            {
                GetComponent<AudioSource>().Pause();
                MainCamera.GetComponent<CameraController>().Reset();
                GameState = GameState.PostBattle;
                postBattle.SetActive(true);
            }
            else
            {
                GetComponent<AudioSource>().UnPause();
                GameState = GameState.Battle;
                AliveCores = NumberOfPlayers;
                MainCamera.GetComponent<CameraController>().Reset();
                StartCoroutine(ResetupGame());
            }
        }

        int oneWinner;
        /// <summary>
        /// Set as soon as an OneWinToRuleThemall coroutine starts, so at most one round award is
        /// pending. ResetRound clears it.
        /// </summary>
        bool oneWin;

        /// <summary>
        /// The crusher is polled every 0.5 s until it is back to Waiting, before players and blocks
        /// are placed again.
        /// </summary>
        IEnumerator ResetupGame()
        {
            if (LevelCrusher.Instance.enabled)
            {
                LevelCrusher.Instance.Uncrush();
                while (LevelCrusher.Instance.CrushingState != LevelCrusher.CrushState.Waiting)
                {
                    yield return new WaitForSeconds(0.5f);
                }
            }
            // GameState was set to Battle in Restart, so the BlockSpawner started by GenerateLevel
            // loops while the countdown plays.
            CountdownInstantiatePlayers();
            GenerateLevel();
        }

        /// <summary>
        /// For each active slot, any earlier clone is despawned and a new one is built from Biggest
        /// at the spawn point with its controller turned on. BiggestShips[i] must be set for every
        /// active slot, because the spawn line reads it without a null check.
        /// </summary>
        public void SpawnBiggestShips()
        {
            for (int i = 0; i < _players.Length; i++)
            {
                if (ActivePlayers[i])
                {
                    if (BiggestShips[i] != null && BiggestShips[i].CloneShip != null)
                    {
                        BiggestShips[i].CloneShip.GetComponent<Core>().DespawnShip();
                    }
                    BiggestShips[i].CloneShip = BiggestShips[i].Biggest.SpawnBlockship(i, PlayerSpawns[i].transform.position).GetComponent<Core>();
                    BiggestShips[i].CloneShip.GetComponent<CoreController>().SetPlayer(i);
                    BiggestShips[i].CloneShip.GetComponent<CoreController>().enabled = true;
                }
            }
        }

        /// <summary>
        /// Every rate seconds during battle, one block is spawned if free blocks (in play minus
        /// connected) are below BlockSpawnMax, and the loop then waits an extra
        /// Spawner.SpawnerDelay. Example: 12 in play, 4 connected and a max of 10 gives 8 &lt; 10,
        /// so a block spawns.
        /// </summary>
        IEnumerator BlockSpawner(float rate)
        {
            if (!BlockSpawnerActive)
            {
                BlockSpawnerActive = true;
                while (GameState == GameState.Battle)
                {
                    yield return new WaitForSeconds(rate);
                    if (GameState == GameState.Battle && (BlocksInPlay.Count - ConnectedBlocks) < BlockSpawnMax)
                    {
                        SpawnRandomBlock();
                        yield return new WaitForSeconds(Spawner.SpawnerDelay);
                    }
                }
                BlockSpawnerActive = false;
            }
        }
        void SpawnRandomBlock()
        {
            SpawnerSpawnNewBlock(RandomBlock(), RandomPosition(), RandomRotation());
        }

        void SpawnRandomBlocks()
        {
            for (int i = 0; i < Blocks.Length; i++)
            {
                SpawnNewBlock(Blocks[i], RandomPosition(), RandomRotation());
            }
        }

        /// <summary>
        /// Only negative ids are rejected. There is no upper bound check here.
        /// </summary>
        bool validPlayerID(int playerID)
        {
            if (playerID < 0)
                return false;
            return true;
        }

        /// <summary>
        /// Logs the loss, stops tracking the block and credits the killer only during Battle. Type
        /// is the exact runtime class name, so only an instance of Core counts as a core loss. With
        /// three players, the first core loss takes AliveCores from 3 to 2 and does nothing. The
        /// second takes it to 1 and starts the award.
        /// </summary>
        public void BlockDestroyed(int player, Block blockD)
        {
            var blockdestr = new BlockDestroyed(player, blockD.CorePlayer, blockD.GetType().Name);
            if (Singleton<GameController>.Instance.DebugLogging) Debug.Log("Player " + blockdestr.Killer + " destroyed " + blockdestr.Type + "(" + blockdestr.Owner + ")");
            if (Singleton<GameController>.Instance.DebugLogging) Debug.Log(blockdestr);
            BlocksInPlay.Remove(blockD.gameObject);
            _blocksDestroyed.Add(blockdestr); 

            if (validPlayerID(blockdestr.Killer) && GameState == GameState.Battle)
            {
                PlayerData[blockdestr.Killer].AddKill(blockdestr);
            }

            if (GameState == GameState.Battle && blockdestr.Type == "Core")
            {
                AliveCores--;
                if (AliveCores == 1)
                {
                    RoundWinCheck(blockdestr);
                }
                else if (AliveCores == 0 && !oneWin)
                {
                    StartCoroutine(OneWinToRuleThemall(blockdestr.Killer));
                }
            }
        }

        /// <summary>
        /// The winner argument is overwritten after the wait. If exactly one core remains, the
        /// first spawned slot receives the round. Otherwise the winner is -1, which ResetRound
        /// treats as a round with no winner.
        /// </summary>
        IEnumerator OneWinToRuleThemall(int winner)
        {
            oneWin = true;
            yield return new WaitForSeconds(1f);
            winner = -1;
            if (AliveCores == 1)
            {
                for (int i = 0; i < _players.Length; i++)
                {
                    if(_players[i]!= null && _players[i].GetComponent<PooledObject>().Spawned)
                    {
                        PlayerData[_players[i].GetComponent<Core>().PlayerId].AddRound();
                        winner = i;
                        break;
                    }
                }
            }
            ResetRound(winner);
        }

        void RoundWinCheck(BlockDestroyed block)
        {
            if (oneWin) return;

            StartCoroutine(OneWinToRuleThemall(block.Killer));
        }

        /// <summary>
        /// Starts a new list for the slot, then spawns TrainingBlocks[i] copies of each block type
        /// around the player's spawn. The y offset uses the int overload of Random.Range, so it is
        /// a whole number from -2 to 1. The Tutorial flag set on guns here is cleared by StartGame.
        /// </summary>
        public void InstantiateTrainingBlocks(int playerNum)
        {
            TrainingBlockLists[playerNum] = new List<GameObject>();
            if (Singleton<GameController>.Instance.DebugLogging) Debug.Log("Training Blocks P" + 1);
            for (int i = 0; i < Blocks.Length; i++)
            {
                if (Singleton<GameController>.Instance.DebugLogging) Debug.Log(" " + i);
                for (int j = 0; j < (TrainingBlocks[i]); j++)
                {
                    if (Singleton<GameController>.Instance.DebugLogging) Debug.Log(" --" + j);
                    GameObject block = ObjectPoolManager.Instance.SpawnObject(Blocks[i].name, PlayerSpawns[playerNum].transform.position + new Vector3(Random.Range(-1.5f, 1.5f), Random.Range(-2, 2), 0),
                        RandomRotation());
                    TrainingBlockLists[playerNum].Add(block);
                    BlocksInPlay.Add(block);

                    Gun gun = block.GetComponent<Gun>();
                    if (gun)
                        gun.GetComponent<Animator>().SetBool("Tutorial", true);
                }

            }
        }

        /// <summary>
        /// Creates an empty list so InstantiateTrainingBlock's callback has somewhere to add
        /// blocks.
        /// </summary>
        public void InitTrainingBlocks(int playerNum)
        {
            TrainingBlockLists[playerNum] = new List<GameObject>();
        }

        /// <summary>
        /// A random sign and a magnitude are picked for each axis, so the offset is ±0.5 to 2 on x
        /// and ±0.5 to 1.5 on y. A block never lands within 0.5 of the spawn on either axis. The
        /// callback runs the caller's action first and records the block only if it exists.
        /// TrainingBlockLists[playerNum] must have been set up before the block finishes spawning.
        /// </summary>
        public void InstantiateTrainingBlock(int playerNum, int block, Action<GameObject> spawnComplete)
        {
            float xRand = Random.Range(0, 2) == 1? 1f :-1f;
            float yRand = Random.Range(0, 2) == 1? 1f :-1f;
            SpawnerReturnBlock(Blocks[block].name, PlayerSpawns[playerNum].transform.position 
                    + new Vector3(xRand * Random.Range(0.5f, 2f), yRand * Random.Range(0.5f, 1.5f), 0),
                    RandomRotation(), (act) => { spawnComplete(act); if (act) TrainingBlockLists[playerNum].Add(act); });

        }

        /// <summary>
        /// A null list means there is nothing to do. Each surviving block dies with killer -1, and
        /// the entries and then the list are set to null.
        /// </summary>
        public void DestroyTrainingBlocks(int PlayerNum)
        {
            if (TrainingBlockLists[PlayerNum] != null)
            {
                for (int i = 0; i < TrainingBlockLists[PlayerNum].Count; i++)
                {
                    if (TrainingBlockLists[PlayerNum] != null && TrainingBlockLists[PlayerNum][i] != null)
                    {
                        TrainingBlockLists[PlayerNum][i].GetComponent<Block>()._Die(-1);
                    }
                    TrainingBlockLists[PlayerNum][i] = null;
                }
                TrainingBlockLists[PlayerNum] = null;
            }
        }

        //BiggestShip
        public void UpdateBiggestShip(int corePlayer, PlayerShip blockShip)
        {
            // Keeps the largest Size per slot. On equal size, the earlier ship stays.
            if (BiggestShips[corePlayer] == null || BiggestShips[corePlayer].Size < blockShip.Size)
            {
                BiggestShips[corePlayer] = blockShip;
            }
        }
        //Respawn
        public void Respawn(int playerId)
        {
            // After one second, InstantiatePlayer returns the dead core, now inactive, to the pool
            // and spawns a new one.
            StartCoroutine(RespawnAfter(playerId, 1f));
        }

        IEnumerator RespawnAfter(int playerId, float delay)
        {
            yield return new WaitForSeconds(delay);
            InstantiatePlayer(playerId);
        }

        /// <summary>
        /// Finds the Power block nearest to player p among those with a negative CorePlayer and
        /// turns its icon flash and highlight on or off. 1e10 is a starting distance larger than
        /// any real one. A negative p does nothing, and _players[p] must hold a spawned core.
        /// </summary>
        public void HighlightPowerBlock(int p, bool on)
        {
            float smallestDist = 1e10f;
            Power smallestPower = null;
            if (p >= 0)
            {
                foreach (var block in BlocksInPlay)
                {
                    Power block_p = block.GetComponent<Power>();
                    if (block_p && block_p.CorePlayer < 0)
                    {
                        float dist = (_players[p].transform.position - block_p.transform.position).magnitude;
                        Debug.Log($"Power Distance{dist}");
                        if (dist < smallestDist)
                        {
                            Debug.Log("Power Distance Updated");
                            smallestDist = dist;
                            smallestPower = block_p;
                        }
                    }
                }
                if (smallestPower != null)
                {
                    smallestPower.FlashPowerIcon(on);
                    smallestPower.HighlightBlock(p, on);
                }
            }
        }

        public struct BlockHolder
        {
            public Block Block;
        }
    }
}
