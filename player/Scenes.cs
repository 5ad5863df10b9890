// The host's part of the scenes: builds in code the objects each scene file would hold, wired as the
// inspector would. Art and sounds are blank placeholders named after what they show.
using System.Collections.Generic;
using UnityEngine;

namespace GamePlayer
{
    /// <summary>
    /// Each scene is a builder method that creates its objects and sets their fields directly; the
    /// builders are handed to Engine.RegisterScene under the scene's name, and they all share the
    /// one skin made in Register.
    /// </summary>
    public static class Scenes
    {
        /// <summary>Level scenes in build order from index 2: balls a ring, rings.</summary>
        public static readonly int[,] Levels = { { 10, 2 }, { 12, 2 }, { 16, 2 }, { 20, 2 }, { 14, 3 }, { 16, 3 }, { 18, 3 }, { 20, 3 } };

        /// <summary>Ring radius of every board, in world units.</summary>
        public const float RingRadius = 3f;

        /// <summary>
        /// Created anew by every Register call and given to the launcher fader, the menu and the
        /// level scenes, so they all draw with the same styles.
        /// </summary>
        static GUISkin s_Skin;

        public static void Register()
        {
            s_Skin = new GUISkin { name = "GameSkin" };
            foreach (string style in new[] { "RoundButton", "RoundButton2", "RoundButton2OFF" })
                s_Skin.GetStyle(style).normal.background = Tex(style);
            Engine.RegisterScene("Launcher", BuildLauncher);
            Engine.RegisterScene("Menu", BuildMenu);
            // Each row gives a scene name such as "Level_10_2" for 10 balls a ring and 2 rings.
            for (int i = 0; i < Levels.GetLength(0); i++)
            {
                // The values are copied into locals declared inside the loop so each lambda keeps
                // its own pair; a lambda reading Levels[i, ...] would see the single loop variable
                // after the loop, i = 8, and go out of range.
                int balls = Levels[i, 0], rings = Levels[i, 1];
                Engine.RegisterScene("Level_" + balls + "_" + rings, () => BuildLevel(balls, rings));
            }
        }

        /// <summary>
        /// Every call makes a new 1x1 texture; only the name tells the placeholders apart.
        /// </summary>
        static Texture2D Tex(string name) { return new Texture2D(1, 1) { name = name }; }

        static Texture[] Textures(string name, int count)
        {
            Texture[] result = new Texture[count];
            // Names are numbered from 0: Textures("Slogan", 3) gives Slogan0, Slogan1 and Slogan2.
            for (int i = 0; i < count; i++) result[i] = Tex(name + i);
            return result;
        }

        static AudioClip Clip(string name, float length) { return new AudioClip(name, length); }

        /// <summary>
        /// The parent is set before the position, so position is always a world position even under
        /// a turned or scaled parent, and the parent setter keeps the new object's world scale at
        /// 1.
        /// </summary>
        static GameObject Object(string name, Transform parent, Vector3 position)
        {
            GameObject go = new GameObject(name);
            if (parent != null) go.transform.parent = parent;
            go.transform.position = position;
            return go;
        }

        static MeshRenderer Visual(GameObject go, Material material)
        {
            MeshRenderer r = go.AddComponent<MeshRenderer>();
            r.sharedMaterial = material;
            return r;
        }

        static Material Mat(string name, string texture)
        {
            // Every material uses the Diffuse shader; a null texture name leaves the material
            // without a main texture.
            Material m = new Material(Shader.Find("Diffuse")) { name = name };
            if (texture != null) m.mainTexture = Tex(texture);
            return m;
        }

        // ---------------------------------------------------------------- Launcher

        static void BuildLauncher()
        {
            // The launcher scene builds no camera; it holds the manager objects, and ConfigGame
            // gets references to the launcher and the level manager at the end.
            ConfigGame config = new GameObject("ConfigGame").AddComponent<ConfigGame>();
            LevelManager levels = new GameObject("LevelManager").AddComponent<LevelManager>();
            new GameObject("LocalizationManager").AddComponent<LocalizationManager>();

            GameObject soundObject = new GameObject("SoundManager");
            AudioSource[] sources = new AudioSource[6];
            // All nine sources sit on one object; only the two loops decide which array each
            // belongs to, six for m_AudioSources and then three for m_AudioSourcesToEnd.
            for (int i = 0; i < sources.Length; i++) sources[i] = soundObject.AddComponent<AudioSource>();
            AudioSource[] toEnd = new AudioSource[3];
            for (int i = 0; i < toEnd.Length; i++) toEnd[i] = soundObject.AddComponent<AudioSource>();
            SoundManager sound = soundObject.AddComponent<SoundManager>();
            sound.m_AudioSources = sources;
            sound.m_AudioSourcesToEnd = toEnd;

            FadeManager fader = new GameObject("FadeManager").AddComponent<FadeManager>();
            fader.m_FadeTexture = Tex("Fade");
            fader.m_GuiSkin = s_Skin;
            fader.m_TextureLogo = Tex("LoadingLogo");
            fader.m_TextureSlogan = Textures("LoadingSlogan", 3);

            GameObject launcherObject = new GameObject("Launcher");
            Launcher launcher = launcherObject.AddComponent<Launcher>();
            launcher.m_LevelName = "Menu";
            launcher.m_Video = new MovieTexture("IntroFilm", 4f, Clip("IntroFilmSound", 4f));
            launcher.m_Fader = fader;
            // The launcher gets a source of its own on its object, apart from the nine
            // SoundManager sources.
            launcher.m_AudioSource = launcherObject.AddComponent<AudioSource>();

            config.m_Launcher = launcher;
            config.m_LevelManager = levels;
        }

        // ---------------------------------------------------------------- Menu

        static void BuildMenu()
        {
            // The orthographic menu camera sits at z -100, in front of the pages at -20 and -21
            // and the background at 50.
            GameObject cameraObject = Object("Main Camera", null, new Vector3(0, 0, -100));
            Camera camera = cameraObject.AddComponent<Camera>();
            camera.orthographic = true;
            cameraObject.AddComponent<CameraRelative>();

            GameObject backgroundObject = Object("Background", null, new Vector3(0, 0, 50));
            Visual(backgroundObject, Mat("MenuBackground", "MenuBackground"));
            Background background = backgroundObject.AddComponent<Background>();
            background.mUseRelativeSize = true;
            background.m_TextureMain = Tex("MainMenuBackground");
            // The iPhone plane is a child of the background, one unit further along z, with its
            // renderer off.
            background.mPlaneiPhone = Object("BackgroundiPhone", backgroundObject.transform, new Vector3(0, 0, 51));
            Visual(background.mPlaneiPhone, Mat("MenuBackgroundiPhone", "MenuBackgroundiPhone")).enabled = false;

            GameObject pergaminoObject = Object("Pergamino", null, new Vector3(0, 0, -20));
            Pergamino pergamino = pergaminoObject.AddComponent<Pergamino>();
            pergamino.m_Pages = new Animation[2];
            pergamino.m_PagesRenderers = new Renderer[2];
            pergamino.m_Audio = Clip("PageTurn", 0.5f);
            for (int i = 0; i < 2; i++)
            {
                // Positions are in world space: page 1 at z -20 and page 2 at -21, one unit nearer
                // the camera.
                GameObject page = Object("Page " + (i + 1), pergaminoObject.transform, new Vector3(0, 0, -20 - i));
                Animation animation = page.AddComponent<Animation>();
                animation.clip = new AnimationClip("Take 001", 1f);
                MeshRenderer r = page.AddComponent<MeshRenderer>();
                // Each page renderer has two materials, the textured back and an untextured
                // picture material, and starts hidden.
                r.sharedMaterials = new[] { Mat("PageBack", "PageBack"), Mat("PagePicture", null) };
                r.enabled = false;
                pergamino.m_Pages[i] = animation;
                pergamino.m_PagesRenderers[i] = r;
            }

            GameObject menuObject = Object("MainMenu", null, Vector3.zero);
            MainMenu menu = menuObject.AddComponent<MainMenu>();
            menu.m_GuiSkin = s_Skin;
            menu.m_Background = background;
            menu.m_AudioMusic = Clip("MenuMusic", 60f);
            menu.m_AudioArrows = Clip("Arrows", 0.3f);
            menu.m_AudioButton = Clip("Button", 0.3f);
            menu.m_AudioClick = Clip("Click", 0.2f);
            menu.m_AudioMotor = Clip("Motor", 1.5f);
            menu.m_AudioPiano = Clip("Piano", 1.5f);
            menu.m_TextureQuestion = Tex("Question");
            menu.m_TextureTools = Tex("Tools");
            menu.m_TextureFB = Tex("Share");
            menu.m_TextureBack = Tex("Back");
            menu.m_TextureContinue = Tex("Continue");
            menu.m_TextureGo = Tex("Go");
            menu.m_TexturePopup = Tex("Popup");
            menu.m_TextureExit = Tex("Exit");
            menu.m_TexturesHelp = Textures("HelpPopup", 3);
            menu.m_TextureRacingMode = Tex("RacingModeBanner");
            menu.m_TextureRelaxMode = Tex("RelaxModeBanner");
            menu.m_TextureRelaxBack = Tex("RelaxColumn");
            menu.m_FinalTexture = Tex("Final");
            menu.m_TextureSlogan = Textures("Slogan", 3);
            menu.m_TextureSloganSmall = Textures("SloganSmall", 3);
            menu.m_TextureSplash = Tex("Splash");
            menu.m_TextureBlack = Tex("Black");
            menu.m_TextureOption = Tex("OptionRow");
            menu.m_TextureOptionLeft = Tex("OptionLeft");
            menu.m_TextureOptionRight = Tex("OptionRight");
            menu.m_TextureLine = Tex("Line");
            menu.m_TextureRings = Textures("Rings", 8);
            menu.m_TextureNumBalls = Textures("Balls", 6);
            menu.m_TextureBallTypes2Rings = Textures("BallLook2Rings", 3);
            menu.m_TextureBallTypes3Rings = Textures("BallLook3Rings", 3);
            menu.m_TextureNumMoves = Textures("Moves", 9);
            menu.m_TextureMusic = Textures("Music", 7);
            menu.m_TextureLogo = Tex("Logo");
            menu.m_TextureLogoSmall = Tex("LogoSmall");
            // The pergamino view is a render texture the size of the default 1024x768 screen, with
            // a 24-bit depth buffer.
            menu.m_TexturePergamino = new RenderTexture(1024, 768, 24, RenderTextureFormat.ARGB32) { name = "PergaminoView" };
            menu.m_Pergamino = pergamino;
            // CreatePrefab gets the builder itself; GameObject's constructor reads
            // Engine.BuildingPrefab, so objects made while that is set are marked as prefab parts.
            menu.m_LevelWindow = Engine.CreatePrefab(BuildLevelWindow);
        }

        static GameObject BuildLevelWindow()
        {
            // The root stays at the origin, so these positions are also its local ones: text rows
            // at y 50, 25, 0 and -25, the locker at y -20, and the stars at x -40, 0 and 40 on y
            // -70.
            GameObject root = new GameObject("LevelWindow");
            Visual(root, Mat("Tile", "Tile"));
            root.AddComponent<PackedSprite>();
            // One white text material is shared by all four text rows.
            Material text = Mat("TileText", null);
            text.SetColor("_Color", Color.white);
            GameObject texts = Object("Texts", root.transform, Vector3.zero);
            string[] names = { "LevelNumber", "Num Balls", "Num Rings", "Num Moves" };
            for (int i = 0; i < names.Length; i++)
            {
                GameObject t = Object(names[i], texts.transform, new Vector3(0, 50 - 25 * i, -1));
                Visual(t, text);
                t.AddComponent<TextMesh>();
            }
            // The Aurea plane sits one unit behind the tile at z 1 and starts with its renderer
            // off.
            Visual(Object("Aurea", root.transform, new Vector3(0, 0, 1)), Mat("Aurea", "Aurea")).enabled = false;
            GameObject locker = Object("Locker", root.transform, new Vector3(0, -20, -2));
            Visual(locker, Mat("Locker", "Locker"));
            locker.AddComponent<PackedSprite>();
            LevelWindow window = root.AddComponent<LevelWindow>();
            for (int i = 0; i < 3; i++)
                window.m_Stars[i] = Visual(Object("Star " + (i + 1), root.transform, new Vector3(-40 + 40 * i, -70, -1)), Mat("Star", "Star"));
            return root;
        }

        // ---------------------------------------------------------------- Levels

        struct Intersection
        {
            /// <summary>
            /// point is the intersection in world space; owner indexes the rings and decides which
            /// ring keeps the ball there.
            /// </summary>
            public Vector3 point;
            public Ball.ESharedLocation location;
            public int owner;
        }

        /// <summary>
        /// N slots a ring, S = slots to an intersection, half-angle a = S*180/N; neighbouring centres are
        /// 2R cos a apart and meet at +-R sin a. Slots lie at a + k*360/N, so the intersections are slots.
        /// Rings are turned 180 degrees about y, so their local z runs along world -z.
        /// </summary>
        static void BuildLevel(int numBalls, int numRings)
        {
            // S is chosen by ball count: 3 for 10 balls, 4 for 12, 14 and 16, and 5 for 18 and 20.
            int slotsToIntersection = numBalls == 10 ? 3 : numBalls <= 16 ? 4 : 5;
            // Example with 10 balls: a = 3*180/10 = 54 degrees, distance = 6*cos 54 = 3.53, height
            // = 3*sin 54 = 2.43; with 20 balls, a = 45, distance 4.24 and height 2.12.
            float halfAngle = slotsToIntersection * 180f / numBalls;
            float distance = 2 * RingRadius * Mathf.Cos(halfAngle * Mathf.Deg2Rad);
            float height = RingRadius * Mathf.Sin(halfAngle * Mathf.Deg2Rad);
            // The chord between neighbouring slots is 2R sin(180/N); a ball takes 90 percent of
            // it, capped at 1: 10 balls give 1.85*0.9, capped to 1, and 20 balls give 0.94*0.9 =
            // 0.85.
            float ballScale = Mathf.Min(1f, 2 * RingRadius * Mathf.Sin(Mathf.PI / numBalls) * 0.9f);

            GameObject cameraObject = Object("Main Camera", null, new Vector3(0, 0, -10));
            cameraObject.AddComponent<Camera>();
            cameraObject.AddComponent<Animation>().clip = new AnimationClip("CameraIntro", 1f);
            GameObject cameraTarget = Object("CameraPositioning", null, new Vector3(0, 0, -11));

            // Rings in the order the code indexes them: Left (RED), Right (BLUE), Center (GREEN).
            string[] ringNames = { "Left", "Right", "Center" };
            Ball.EBallType[] types = { Ball.EBallType.RED, Ball.EBallType.BLUE, Ball.EBallType.GREEN };
            GameplayManager.ECirclePosition[] positions = { GameplayManager.ECirclePosition.ECIRCLE_LEFT, GameplayManager.ECirclePosition.ECIRCLE_RIGHT, GameplayManager.ECirclePosition.ECIRCLE_CENTER };
            // Two rings sit at plus and minus distance/2 so they meet on x = 0; with three rings
            // Center is at 0 and the others a full distance away, which puts the intersections at
            // plus and minus distance/2.
            float[] centres = numRings == 2 ? new[] { -distance * 0.5f, distance * 0.5f } : new[] { -distance, distance, 0f };

            List<Intersection> shared = new List<Intersection>();
            // Each intersection is kept by one ring, its owner, and skipped by the other: with two
            // rings Left keeps NE and Right keeps SE; with three, Left keeps NW, Center keeps SW
            // and NE, and Right keeps SE.
            if (numRings == 2)
            {
                shared.Add(new Intersection { point = new Vector3(0, height, 0), location = Ball.ESharedLocation.SHARED_NE, owner = 0 });
                shared.Add(new Intersection { point = new Vector3(0, -height, 0), location = Ball.ESharedLocation.SHARED_SE, owner = 1 });
            }
            else
            {
                shared.Add(new Intersection { point = new Vector3(-distance * 0.5f, height, 0), location = Ball.ESharedLocation.SHARED_NW, owner = 0 });
                shared.Add(new Intersection { point = new Vector3(-distance * 0.5f, -height, 0), location = Ball.ESharedLocation.SHARED_SW, owner = 2 });
                shared.Add(new Intersection { point = new Vector3(distance * 0.5f, height, 0), location = Ball.ESharedLocation.SHARED_NE, owner = 2 });
                shared.Add(new Intersection { point = new Vector3(distance * 0.5f, -height, 0), location = Ball.ESharedLocation.SHARED_SE, owner = 1 });
            }

            AudioClip ringClick = Clip("RingClick", 0.2f);
            Circle[] circles = new Circle[numRings];
            Ball seBall = null, tutorialBall = null;
            for (int r = 0; r < numRings; r++)
            {
                GameObject ring = Object(ringNames[r] + " Ring", null, new Vector3(centres[r], 0, 0));
                // The turn is set before any ball is added; since Object places balls by world
                // position, it changes their local coordinates, not where they appear.
                ring.transform.rotation = Quaternion.Euler(0, 180, 0);
                Material material = Mat(types[r] + "Ball", types[r] + "Ball");
                for (int k = 0; k < numBalls; k++)
                {
                    // For even N both intersections of a ring fall on slots: the neighbour on its
                    // right is met at k = 0 and N - S, the neighbour on its left at N/2 - S and
                    // N/2; with 10 balls that is Left slots 0 and 7, Right slots 2 and 5.
                    float angle = (halfAngle + k * 360f / numBalls) * Mathf.Deg2Rad;
                    Vector3 point = new Vector3(centres[r] + RingRadius * Mathf.Cos(angle), RingRadius * Mathf.Sin(angle), 0);
                    Ball.ESharedLocation location = Ball.ESharedLocation.NO_SHARED;
                    bool skip = false;
                    foreach (Intersection i in shared)
                        if ((i.point - point).sqrMagnitude < 0.01f)
                        {
                            // A matching slot takes the intersection's location, but only the
                            // owner builds the ball, so one ball marks each intersection: with 10
                            // balls and two rings, Left skips slot 7 and Right skips slot 2,
                            // leaving 9 balls each, 18 in all.
                            skip = i.owner != r;
                            location = i.location;
                        }
                    if (skip) continue;

                    GameObject ballObject = Object(types[r] + " Ball " + (k + 1), ring.transform, point);
                    ballObject.layer = LayerMask.NameToLayer("ball");
                    ballObject.transform.localScale = Vector3.one * ballScale;
                    Visual(ballObject, material);
                    Ball ball = ballObject.AddComponent<Ball>();
                    ball.m_eType = types[r];
                    ball.m_eSharedLocation = location;
                    // Left skips only slot N - S, which is at least 7 in every Levels entry, so
                    // slot 1 always gets a ball; Right owns SE, so seBall gets set too.
                    if (location == Ball.ESharedLocation.SHARED_SE) seBall = ball;
                    if (r == 0 && k == 1) tutorialBall = ball;
                }
                // Circle is added after the balls, so its object already holds all its ball
                // children when the component is created.
                circles[r] = ring.AddComponent<Circle>();
                circles[r].m_eBallType = types[r];
                circles[r].m_eCirclePosition = positions[r];
                circles[r].m_AudioClick = ringClick;
            }

            AudioClip[] ballSounds = { Clip("BallSound1", 0.3f), Clip("BallSound2", 0.3f) };
            foreach (Intersection i in shared)
            {
                // The trigger object sits one unit toward the camera and its sphere centre is
                // offset by +1, so the 0.2-radius sphere lies on the ring plane at z 0.
                GameObject trigger = Object("Trigger " + i.location, null, i.point + new Vector3(0, 0, -1));
                SphereCollider sphere = trigger.AddComponent<SphereCollider>();
                sphere.isTrigger = true;
                sphere.center = new Vector3(0, 0, 1);
                sphere.radius = 0.2f;
                trigger.AddComponent<TriggerShared>().m_eLocation = i.location;
                trigger.AddComponent<TriggerSound>().mBallSound = ballSounds;
            }

            // The table sits at z 2, behind the balls at z 0, with its iPhone plane another 0.1
            // further along z.
            GameObject table = Object("Table", null, new Vector3(0, 0, 2));
            Renderer tableRenderer = Visual(table, Mat("Table", "Table"));
            Background background = table.AddComponent<Background>();
            background.mPlaneiPhone = Object("TableiPhone", table.transform, new Vector3(0, 0, 2.1f));
            Visual(background.mPlaneiPhone, Mat("TableiPhone", "TableiPhone"));

            // Tutorial objects: the SE target, the Left ball that the first right move brings back to SE
            // and the solved SE ball, each with an indicator, and the two GUI arrows.
            GameObject target = Object("TutorialTarget", null, shared[numRings == 2 ? 1 : 3].point);
            // The target taken above, shared[1] or shared[3], is the SE intersection in both
            // layouts; indicator 2 has no parent and stands on it, while the other two follow
            // their balls.
            Transform[] indicatorParents = { tutorialBall.transform, null, seBall.transform };
            Indicator[] indicators = new Indicator[3];
            for (int i = 0; i < 3; i++)
            {
                Vector3 at = indicatorParents[i] != null ? indicatorParents[i].position : target.transform.position;
                // Because Object sets the parent first, a marker under a scaled ball keeps world
                // scale 1; the -0.6 z offset puts it in front of its ball, toward the camera.
                GameObject marker = Object("Indicator " + (i + 1), indicatorParents[i], at + new Vector3(0, 0, -0.6f));
                Visual(marker, Mat("Indicator", "IndicatorOff"));
                // Indicator 2, the one on the target, gets a differently named mesh from the two
                // on balls.
                marker.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = i == 1 ? "NewIndicatorPlane" : "IndicatorRing" };
                indicators[i] = marker.AddComponent<Indicator>();
                indicators[i].m_TextureOn = Tex("IndicatorOn");
                indicators[i].m_TextureOff = Tex("IndicatorOff");
            }
            TutorialArrow[] arrows = new TutorialArrow[2];
            for (int i = 0; i < 2; i++)
            {
                arrows[i] = new GameObject("TutorialArrow " + (i + 1)).AddComponent<TutorialArrow>();
                arrows[i].m_Texture = Tex("TutorialArrow");
            }

            GameObject miniMap = new GameObject("MiniMap");
            GameObject miniMapFrame = new GameObject("MiniMapFrame");
            // The frame's GUITexture is added here and read back below with GetComponent, while
            // the minimap's GUITexture is added in the assignment itself.
            miniMapFrame.AddComponent<GUITexture>().texture = Tex("MiniMapFrame");

            // GameplayManager is wired last, once every object it refers to exists.
            GameplayManager game = new GameObject("GameplayManager").AddComponent<GameplayManager>();
            game.m_Circles = circles;
            game.m_TutorialArrow = arrows;
            // The tutorial transforms are ordered SE target, Left slot-1 ball, SE ball;
            // mIndicatorBalls holds the last two in the same order.
            game.m_TutorialBalls = new[] { target.transform, tutorialBall.transform, seBall.transform };
            game.m_GuiSkin = s_Skin;
            game.m_AudioWin = new[] { Clip("Win", 2f) };
            game.m_AudioBalls = Clip("Balls", 0.5f);
            game.m_CameraTransform = cameraObject.transform;
            game.m_CameraPositioning = cameraTarget.transform;
            game.m_TextureScoreBack = Tex("ScoreBack");
            game.m_TextureHome = Tex("Home");
            game.m_TextureUndo = Tex("Undo");
            game.m_TextureSolve = Tex("Solve");
            game.m_TextureQuestion = Tex("Question");
            game.m_TextureReplay = Tex("Replay");
            game.m_TextureContinue = Tex("Continue");
            game.m_TextureRestart = Tex("Restart");
            game.m_TextureBalls2Rings = Textures("BallTexture2Rings", 6);
            game.m_TextureBalls3Rings = Textures("BallTexture3Rings", 9);
            game.m_Background = tableRenderer;
            game.m_MiniMap = miniMap.AddComponent<GUITexture>();
            game.m_MiniMap_Frame = miniMapFrame.GetComponent<GUITexture>();
            game.mIndicators = indicators;
            game.mIndicatorBalls = new[] { tutorialBall, seBall };

            // The in-game menu gets its own textures and shares the common skin.
            GameMenu gameMenu = new GameObject("GameMenu").AddComponent<GameMenu>();
            gameMenu.m_TextureContinue = Tex("Continue");
            gameMenu.m_TexturePopup = Tex("Popup");
            gameMenu.m_TextureLine = Tex("Line");
            gameMenu.mBackground = Tex("MenuBackground");
            gameMenu.m_TextureStar = Textures("Star", 3);
            gameMenu.m_TextureResults = Tex("Results");
            gameMenu.m_GuiSkin = s_Skin;
            gameMenu.mAudioResults = Clip("Results", 2f);
        }
    }
}
