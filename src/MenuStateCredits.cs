/*
 * Scrolls a credits list upward inside a fixed window over the menu. OnEnter sets the window and
 * styles, then ParseFile reads the credits XML from Resources into a list of titles, names and
 * images, each with a rect in window coordinates and an alpha that starts at 0. Update moves every
 * entry up 30 units per second and fades entries near the window's top and bottom edges. Once the
 * last entry has left the top it asks MainMenu for the options screen, as the back button also
 * does. ReadBinaryFile and WriteBinaryFile store the same list in a binary layout.
 */
using UnityEngine;
using System.Timers;
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

public class MenuStateCredits : MenuState
{
    /// <summary>
    /// One credits line; rect is relative to m_Rect because OnGUIManual draws inside a GUI group.
    /// Being a struct, any change must be written back into the list.
    /// </summary>
    struct SCreditsInfo
    {
        public bool bTitle;
        public bool bImage;
        public Color color;
        public Texture texture;
        public Rect rect;
        public string name;
    }
    private GUIStyle mNamesStyle;
    private GUIStyle mTitlesStyle;
    private Rect m_Rect;

    private List<SCreditsInfo> m_CreditsInfo = new List<SCreditsInfo>();

    // Use this for initialization
    public override void OnEnter (MainMenu menu) 
	{ 
        base.OnEnter(menu);

        float rectWidth = 614.4f;
        float rectHeight = 460.8f;
        // Window centred in the 1024-wide space: x = 512 - 307.2 = 204.8, and it spans y 230.4 to
        // 691.2.
        m_Rect = new Rect(512 - rectWidth * 0.5f, 230.4f, rectWidth, rectHeight);

        mNamesStyle = m_Menu.m_GuiSkin.label;
        mTitlesStyle = m_Menu.m_GuiSkin.GetStyle("CreditsTitle");
        ParseFile("credits");
	}
	
    public override void OnExit() 
    {
        
    }
    
    public override MenuType GetMenuType()
    {
        return MenuType.MENU_CREDITS;
    }

    void ParseFile(string file)
    {
        TextAsset asset = Resources.Load(file) as TextAsset;
        XmlTextReader reader = new XmlTextReader(new StringReader(asset.text));
        // Resolvers are set to null on both reader and document, so no external resources named in
        // the XML are fetched.
        reader.XmlResolver = null;
        reader.Read();
        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;
        doc.Load(reader);

        // Uses the first credits element; each direct child is a title with name children or an
        // image, and any other element name only moves y down.
        XmlElement creditsNode = (XmlElement) doc.GetElementsByTagName("credits")[0];

        float width = m_Rect.width;
        float height = 61.44f;
        float x = 0.0f;
        // First entry starts 188.8 into the 460.8-high window (460.8 - 272).
        float y = m_Rect.height - 272;

        for (int i = 0; i < creditsNode.ChildNodes.Count; i++)
        {
            SCreditsInfo info = new SCreditsInfo();
            XmlNode xmlinfo = creditsNode.ChildNodes[i];

            info.color = Color.black;
            // Entries start fully transparent; Update sets their alpha from their position.
            info.color.a = 0.0f;
            if (xmlinfo.Name == "title")
            {
                info.bImage = false;
                info.bTitle = true;
                string name = xmlinfo.Attributes["value"].InnerXml;
                info.name = m_Menu.mLoc.Localize(name);
                info.rect = new Rect(x, y, width, height);
                m_CreditsInfo.Add(info);
                // A title takes its fixed 61.44 height plus a 24 gap, so a title at y=188.8 puts
                // its first name at 274.24.
                y += height + 24.0f;
                for (int j = 0; j < xmlinfo.ChildNodes.Count; j++)
                {
                    SCreditsInfo info2 = new SCreditsInfo();
                    info2.color = Color.white;
                    info2.color.a = 0.0f;
                    info2.bTitle = false;
                    info2.bImage = false;
                    info2.rect = new Rect(x, y, width, height);
                    XmlNode xelem = xmlinfo.ChildNodes[j];
                    bool translate = false;
                    // translate is read only when the element has more than one attribute; its
                    // value is lower-cased and compared with true.
                    if (xelem.Attributes.Count > 1)
                    {
                        string key = xelem.Attributes["translate"].InnerXml;
                        key = key.ToLower();
                        translate = (key == "true");
                    }
                    info2.name = xelem.Attributes["value"].InnerXml;
                    info2.name = (translate) ? m_Menu.mLoc.Localize(info2.name) : info2.name;
                    // Name height comes from the label style wrapped to the window width, so a
                    // long name takes several lines and pushes later entries down by that height
                    // plus 16.
                    info2.rect.height = mNamesStyle.CalcHeight(new GUIContent(info2.name), width);
                    m_CreditsInfo.Add(info2);
                    Debug.Log("============> " + height);
                    y += info2.rect.height + 16.0f;
                }
            }
            else if (xmlinfo.Name == "image")
            {
                info.bTitle = false;
                info.bImage = true;
                info.name = xmlinfo.Attributes["value"].InnerXml;
                // Width and height must be integer strings; the image is centred, so width 200
                // gives x = 307.2 - 100 = 207.2.
                float tmpwidth = Convert.ToInt32(xmlinfo.Attributes["width"].InnerXml);
                float tmpheight = Convert.ToInt32(xmlinfo.Attributes["height"].InnerXml);
                info.rect = new Rect(width * 0.5f - tmpwidth * 0.5f, y, tmpwidth, tmpheight);
                // Only this name gets a texture; other images keep a null texture, and OnGUIManual
                // draws their name as a plain label instead.
                if (info.name == "logo_dwg")
                {
                    info.texture = m_Menu.m_TextureFB;
                }
                m_CreditsInfo.Add(info);
                y += tmpheight;
            }
            // Every top-level node, an unrecognised one included, adds a further 69.44 gap.
            y += height + 8.0f;
        }
        doc.RemoveAll();
        doc = null;
        reader.Close();
        reader = null;
        asset = null;
    }

    void ReadBinaryFile()
    {
        TextAsset asset = Resources.Load("credits_bin") as TextAsset;
        if (!asset)
        {
            Debug.LogWarning("[GUICredits: ReadBinaryFile] Es NULL chaval que tu culo huele mal!");
        }
        // Reads the layout WriteBinaryFile produces: a count, then per entry bImage, bTitle, name,
        // x, y, width, height, and a texture name for images; the reads must match the writes in
        // order.
        Stream stream = new MemoryStream(asset.bytes);
        BinaryReader br= new BinaryReader(stream);
        int num = br.ReadInt32();
        m_CreditsInfo = new List<SCreditsInfo>(num);
        for (int i=0;i<num;i++)
        {
            SCreditsInfo info = new SCreditsInfo();
            info.bImage = br.ReadBoolean();
            info.bTitle = br.ReadBoolean();
            // Colour is taken from the current GUI.color rather than the file; alpha starts at 0
            // as in ParseFile.
            info.color = GUI.color;
            info.color.a = 0.0f;
            info.name = br.ReadString();
            
            float x = br.ReadSingle();
            float y = br.ReadSingle();
            float width = br.ReadSingle();
            float height = br.ReadSingle();
            info.rect = new Rect(x, y, width, height);
            if (info.bImage)
            {
                string name = br.ReadString();
                // Texture names map to menu textures; any other image name leaves the texture
                // null.
                if (name == "menu_logo_cosmonaut")
                {
                    info.texture = m_Menu.m_TextureFB;
                }
                else if (name == "unitylogo")
                {
                    info.texture = m_Menu.m_TextureLogo;
                }
            }
            m_CreditsInfo.Add(info);
        }
        
        br.Close();
        asset = null;
        
        Resources.UnloadUnusedAssets();
    }

    void WriteBinaryFile()
    {
        // Written as a .txt under Assets/Resources so Resources.Load can return it as the
        // TextAsset credits_bin. Image entries need a texture, since its name is written.
        Stream stream = new FileStream("Assets//Resources//credits_bin.txt", FileMode.Create);
        BinaryWriter bw = new BinaryWriter(stream);
        bw.Write(m_CreditsInfo.Count);
        bw.Flush();
        for (int i = 0; i < m_CreditsInfo.Count; i++)
        {
            bw.Write(m_CreditsInfo[i].bImage);
            bw.Flush();
            bw.Write(m_CreditsInfo[i].bTitle);
            bw.Flush();
            bw.Write(m_CreditsInfo[i].name);
            bw.Flush();
            bw.Write(m_CreditsInfo[i].rect.x);
            bw.Flush();
            bw.Write(m_CreditsInfo[i].rect.y);
            bw.Flush();
            bw.Write(m_CreditsInfo[i].rect.width);
            bw.Flush();
            bw.Write(m_CreditsInfo[i].rect.height);
            bw.Flush();
            if (m_CreditsInfo[i].bImage)
            {
                bw.Write(m_CreditsInfo[i].texture.name);
                bw.Flush();
            }
        }
        bw.Close();
    }

    public override void Update()
    {
        for (int i = 0; i < m_CreditsInfo.Count; i++)
        {
            SCreditsInfo info = m_CreditsInfo[i];
            // posy is the entry's top in screen units. Top band: from 32 below the window top the
            // entry fades out over 20 units, so posy 252.4 gives delta 10 and alpha 0.5, and alpha
            // is 0 from posy 242.4 upward.
            float posy = m_Rect.yMin + info.rect.y;
            if (posy < m_Rect.yMin + 32.0f)
            {
                float delta = m_Rect.yMin + 32.0f - posy;
                float alpha = Mathf.Clamp01(1.0f - (delta / 20.0f));
                info.color.a = alpha;
            }   
            else if (posy < m_Rect.yMax)
            {
                // Bottom band: alpha is 1 above posy 531.2 and falls to 0 at 631.2, so posy 581.2
                // gives 0.5; entries at or below yMax keep their previous alpha.
                float delta = posy - (m_Rect.yMax - 160.0f);
                float alpha = 1.0f - Mathf.Clamp01(delta / 100);
                info.color.a = alpha;
            }        
            // Scrolls 30 units per second whatever the frame rate.
            info.rect.y -= Time.deltaTime * 30.0f;
            // Write-back needed because info is a copy of the struct.
            m_CreditsInfo[i] = info;
            
        }
        // Requires at least one entry; the last entry's bottom passing above the group top ends
        // the credits.
        SCreditsInfo lastInfo = m_CreditsInfo[m_CreditsInfo.Count - 1];
        if (lastInfo.rect.yMax < 0)
        {
            m_Menu.ChangeState(new MenuStateOptions());
        }
        
    }
    public override void OnGUIManual()
    {
        GUI.Label(new Rect(0, 0, 1024.0f, 0), m_Menu.mLoc.Localize("LTXT_CREDITS_TITLE"), m_Menu.m_GuiSkin.GetStyle("Titles"));

        // GUI.color is saved and restored around the per-entry tint so later GUI drawing is not
        // faded.
        Color tmpcolor = GUI.color;

        // Logo sized 268.8 by 96.96 and placed so it overhangs the right edge by 24.
        float width = 52.50f * 5.12f;
        float height = 18.9375f * 5.12f;

        GUI.DrawTexture(new Rect(1024.0f - width + 24.0f, 0, width, height), m_Menu.m_TextureLogoSmall);

        width = 31.625f * 5.12f;
        height = 2.5f * 5.12f;

        GUI.DrawTexture(new Rect(1024.0f - width - 32.0f, 64, width, height), m_Menu.m_TextureSloganSmall[m_Menu.mLoc.GetLanguageIndex()]);
       


        // The group offsets entry rects by the window origin and clips anything outside it.
        GUI.BeginGroup(m_Rect);
        for (int i=0;i<m_CreditsInfo.Count;i++)
        {
            SCreditsInfo info = m_CreditsInfo[i];
            GUI.color = info.color;
            // A texture takes precedence over the title style; image entries without a texture
            // fall through to the name style.
            if (info.texture != null)
            {
                GUI.DrawTexture(info.rect, info.texture);
            }
            else if (info.bTitle)
            {
                GUI.Label(info.rect, info.name, mTitlesStyle);
            }
            else
            {
                GUI.Label(info.rect, info.name, mNamesStyle);
            }
        }
        GUI.EndGroup();
        GUI.color = tmpcolor;
        if (GUI.Button(new Rect(28, 640, 119.2f, 119.2f), string.Empty, m_Menu.m_GuiSkin.GetStyle("RoundButton")))
        {
            m_Menu.m_Sound.PlaySound(m_Menu.m_AudioClick, 0.3f);
            m_Menu.ChangeState(new MenuStateOptions());
        }
        // Back icon drawn after the button so it shows on top of it.
        GUI.DrawTexture(new Rect(60, 674.4f, 50.4f, 50.4f), m_Menu.m_TextureBack);
        
    }
}
