/*
 * Shows the results panel after a level. OnEnter takes a snapshot of moves, time, undos, score and
 * stars from GameplayManager, and chooses the button label by whether the current level is the
 * last stage. Update watches for a click inside a hit rect scaled to screen pixels, then blinks
 * the label's alpha for one second before calling ContinueNextLevel. OnGUILast draws the panel in
 * a 1024 by 768 layout, with names left-aligned and values right-aligned in each row.
 */
using UnityEngine;
using System;

public class GameMenuStateResults : GameMenuState
{
    public GameMenuStateResults()
    {

    }

    public override void OnEnter(GameMenu menu)
    {
        base.OnEnter(menu);

        m_GuiStyle = m_Menu.m_GuiSkin.GetStyle("TIMES BOLD");
        // The style is shared through the skin, so its old alignment is kept for OnExit to
        // restore.
        mOldTextAnchor = m_GuiStyle.alignment;
        m_GuiStyle.alignment = TextAnchor.UpperCenter;

        mStyleTimesBold18 = m_Menu.m_GuiSkin.GetStyle("TIMES BOLD 18");

        // The drawn label keeps layout coordinates, while the larger hit rect is converted to
        // screen pixels for comparison with Input.mousePosition. On a 2048 by 1536 screen it
        // becomes x 704, y 969.6, 640 by 160.
        mContinueButtonRect = new Rect(392, 508.8f, 240, 80);

        mContinueButtonRectLogic = new Rect(352, 484.8f, 320, 80);

        float hRatio = UnityEngine.Screen.height / 768f;
        float wRatio = UnityEngine.Screen.width / 1024f;

        mContinueButtonRectLogic.x *= wRatio;
        mContinueButtonRectLogic.width *= wRatio;

        mContinueButtonRectLogic.y *= hRatio;
        mContinueButtonRectLogic.height *= hRatio;

        mGameplayMgr = (GameplayManager)GameObject.FindObjectOfType(typeof(GameplayManager));

        m_iNumMoves = mGameplayMgr.GetNumMovementsDone();

        TimeSpan time = TimeSpan.FromSeconds(mGameplayMgr.GetTimePlaying());
        // Each field is padded to two digits, so 3725 seconds gives "01:02:05". TimeSpan.Hours is
        // only the hours part, so whole days are dropped.
        m_TimePlayed = time.Hours.ToString("00") + ":" + time.Minutes.ToString("00") + ":" + time.Seconds.ToString("00");

        m_iNumUndos = mGameplayMgr.GetUndosDone();
        m_iScore = mGameplayMgr.GetScore();

        m_iNumStars = mGameplayMgr.CalculateNumberOfStars();

        ConfigGame config = (ConfigGame)GameObject.FindObjectOfType(typeof(ConfigGame));
        LevelManager levelManager = (LevelManager)GameObject.FindObjectOfType(typeof(LevelManager));
        mIsFinalMessage = (config.AreAllLevelsWith3Stars());

        // CURR_LEVEL defaults to 0 when unset. With 24 stages, only index 23 counts as the last
        // level.
        bool bIsLastLevel = (PlayerPrefs.GetInt("CURR_LEVEL") == levelManager.GetNumStages() - 1);

        if (!bIsLastLevel)
        {
            mButtonText = m_Menu.mLoc.Localize("LTXT_NEXT_LEVEL");
        }
        else
        {
            mButtonText = m_Menu.mLoc.Localize("LTXT_RELAX_MODE_PANEL");
        }

    }

    public override void OnExit()
    {
        m_GuiStyle.alignment = mOldTextAnchor;

        Debug.Log("=================================> Callling on exit of the state");
    }

    public override GameMenuState.MenuType GetMenuType()
    {
        return GameMenuState.MenuType.GAME_MENU_RESULTS;
    }

    public override void Update()
    {
        if (!m_bIsVibrating)
        {
            // Y is flipped because mouse coordinates start at the bottom left while GUI rects
            // start at the top left.
            Vector3 touchPos = new Vector3(Input.mousePosition.x, Screen.height - Input.mousePosition.y, 0);

            if (Input.GetMouseButtonDown(0) && mContinueButtonRectLogic.Contains(touchPos))
            {
                // While the blink runs, further clicks are not checked.
                m_fVibrationTime = MAX_VIBRATION_TIME;
                m_bIsVibrating = true;
            }
        }
        else
        {
            m_fVibrationTime -= Time.deltaTime;

            // fElapsed goes from 0 to 1 over MAX_VIBRATION_TIME. The alpha is (cos(6πt)+1)/2,
            // which gives three full fades starting from opaque: at t = 1/6 it is 0, and at t =
            // 1/3 it is 1 again.
            float fElapsed = 1.0f - m_fVibrationTime / MAX_VIBRATION_TIME;

            m_fButtonAlpha = (Mathf.Sin(Mathf.PI / 2f + 3.0f * 2f * Mathf.PI * (fElapsed)) + 1) * 0.5f;

            // Advancing waits until the blink timer has run out.
            if (m_fVibrationTime < 0)
            {
                mGameplayMgr.ContinueNextLevel();
            }

        }
    }

    public override void OnGUILast()
    {

        GUI.DrawTexture(new Rect(307.2f, 179.2f, 409.6f, 409.6f), m_Menu.m_TextureResults);

        GUI.Label(new Rect(432, 219.2f, 160, 80), m_Menu.mLoc.Localize("LTXT_RESULTS"), m_GuiStyle);

        float fNumberMargin = 48;
        float fStartX = 307.2f + fNumberMargin;
        // With a 48 margin the column width is (409.6 − 96) × 0.6 = 188.16, and the names start at
        // x 355.2.
        float fNumberWidth = (409.6f - fNumberMargin * 2) * 0.6f;
        float fStartY = 283.2f;
        float fYOffset = 40.32f;

        // The shared style's alignment is switched on every repaint: left for names, right for
        // values, and centred at 342 for the button label.
        mStyleTimesBold18.alignment = TextAnchor.MiddleLeft;

        GUI.Label(new Rect(fStartX, fStartY, fNumberWidth, fYOffset), m_Menu.mLoc.Localize("LTXT_MOVES") + ":", mStyleTimesBold18);
        GUI.Label(new Rect(fStartX, fStartY + fYOffset, fNumberWidth, fYOffset), m_Menu.mLoc.Localize("LTXT_TIME") + ":", mStyleTimesBold18);
        GUI.Label(new Rect(fStartX, fStartY + fYOffset * 2, fNumberWidth, fYOffset), m_Menu.mLoc.Localize("LTXT_UNDO") + ":", mStyleTimesBold18);
        GUI.Label(new Rect(fStartX, fStartY + fYOffset * 3, fNumberWidth, fYOffset), m_Menu.mLoc.Localize("LTXT_INGAME_SCORE") + ":", mStyleTimesBold18);
        GUI.Label(new Rect(fStartX, fStartY + fYOffset * 4, fNumberWidth, fYOffset), m_Menu.mLoc.Localize("LTXT_STARS") + ":", mStyleTimesBold18);

        mStyleTimesBold18.alignment = TextAnchor.MiddleRight;

        // Values end 48 pixels inside the panel's right edge, at 668.8, so they start at 480.64
        // and overlap the name column within the same row.
        fStartX = (716.8f - fNumberMargin) - fNumberWidth;

        GUI.Label(new Rect(fStartX, fStartY, fNumberWidth, fYOffset), m_iNumMoves.ToString(), mStyleTimesBold18);
        GUI.Label(new Rect(fStartX, fStartY + fYOffset, fNumberWidth, fYOffset), m_TimePlayed, mStyleTimesBold18);
        GUI.Label(new Rect(fStartX, fStartY + fYOffset * 2, fNumberWidth, fYOffset), m_iNumUndos.ToString(), mStyleTimesBold18);
        GUI.Label(new Rect(fStartX, fStartY + fYOffset * 3, fNumberWidth, fYOffset), m_iScore.ToString(), mStyleTimesBold18);

        for (int a = 0; a < m_iNumStars; a++)
        {
            // Stars go from right to left in 48-pixel steps: star 0 sits at x 627.2, star 1 at
            // 579.2. The texture index runs backwards, so the rightmost star uses the highest
            // index.
            GUI.DrawTexture(new Rect(fStartX + (fNumberWidth) - (a + 1) * 30 * 1.6f + 6.4f, fStartY + fYOffset * 4 - 6.4f, 56, 56), m_Menu.m_TextureStar[m_iNumStars - 1 - a]);
        }

        mStyleTimesBold18.alignment = TextAnchor.UpperCenter;

        // Saving and restoring GUI.color keeps the blink alpha on the button label only.
        Color oldColor = GUI.color;

        Color newColor = oldColor;

        newColor.a = m_fButtonAlpha;

        GUI.color = newColor;

        GUI.Label(mContinueButtonRect, mButtonText, mStyleTimesBold18);

        GUI.color = oldColor;

    }

    private Rect mContinueButtonRect;
    private Rect mContinueButtonRectLogic;

    private int m_iNumStars = 1;

    private GameplayManager mGameplayMgr = null;
    private int m_iNumMoves = 0;
    private string m_TimePlayed;
    private string mButtonText = "";
    private int m_iNumUndos = 0;
    private int m_iScore = 0;

    /// <summary>
    /// Length in seconds of the blink that runs before the level advances.
    /// </summary>
    private static float MAX_VIBRATION_TIME = 1f;

    private float m_fVibrationTime = 0;
    private bool m_bIsVibrating = false;

    private float m_fButtonAlpha = 1;

    private bool mIsFinalMessage = false;

    private GUIStyle mStyleTimesBold18 = null;

    private TextAnchor mOldTextAnchor;
}
