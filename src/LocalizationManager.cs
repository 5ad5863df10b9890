/*
 * Holds the id-to-text table for the current language and survives scene loads. Start takes the
 * language index saved for the selected profile, or maps the system language when none is saved.
 * It then loads Resources/Languages/<name> as XML into a dictionary. SwitchLanguage cycles the
 * index through LanguageList, reloads the table and saves the choice for the profile. Localize
 * returns the table entry, or the id itself when the entry is absent; the table can also be
 * written to and read from a binary file.
 */
using UnityEngine;
using System.IO;
using System.Xml;
using System.Collections.Generic;

public class LocalizationManager : MonoBehaviour
{
	private string m_szLanguage;

	private Dictionary<string,string> m_Texts;
	int m_iCurrLanguage;
	
	string[] LanguageList = { "english",  "spanish", "catalan" };
	
	void Awake()
	{
		DontDestroyOnLoad( this );
	}

	void Start()
	{
		int iProfileSelected = PlayerPrefs.GetInt( "PROFILE", 0 );
		// The index must be 0, 1 or 2 to address LanguageList; 100 marks that no choice is saved.
		// Only Spanish and Catalan system languages get a non-English index.
		int iLanguage = PlayerPrefs.GetInt( iProfileSelected + "LANGUAGE", 100 );
		if( iLanguage == 100 )
		{
			SystemLanguage sys = Application.systemLanguage;

			switch( sys )
			{
			case SystemLanguage.Spanish:
				iLanguage = 1;
				break;
			case SystemLanguage.Catalan:
				iLanguage = 2;
				break;
			default:
				iLanguage = 0;
				break;
			}
		}
			
		ParseLanguageFile( LanguageList[iLanguage] );
		m_iCurrLanguage = iLanguage;
	}
	
	public void SwitchLanguage( bool bSwitchLeft )
	{
		int iProfileSelected = PlayerPrefs.GetInt( "PROFILE", 0 );

		if( bSwitchLeft )
		{
			// Wraps both ways: left from 0 goes to 2, and right from 2 goes to 0.
			m_iCurrLanguage =( m_iCurrLanguage -1 < 0) ? LanguageList.Length -1 : m_iCurrLanguage -1;
		}
		else
		{
			m_iCurrLanguage = (m_iCurrLanguage +1) % LanguageList.Length;
		}

		ParseLanguageFile( LanguageList[m_iCurrLanguage] );
		PlayerPrefs.SetInt( iProfileSelected + "LANGUAGE", m_iCurrLanguage );
	}
	
	public string GetLanguage()
	{
		return LanguageList[m_iCurrLanguage];
	}

	public int GetLanguageIndex()
	{
		return m_iCurrLanguage;
	}
	
	public void ParseLanguageFile( string szForcedLanguage )
	{
		int iProfileSelected = PlayerPrefs.GetInt( "PROFILE", 0 );

		string szTextFile = "Languages/";
		
		m_szLanguage = szForcedLanguage;
		
		if( szForcedLanguage == string.Empty )
		{
			string szSystemLanguage = PlayerPrefs.GetString( "LanguageSystem" );
			
			if( szSystemLanguage == "es" )
			{
				m_iCurrLanguage = 1;
				m_szLanguage = "spanish";
			}
			else
			{
				m_iCurrLanguage = 0;
				m_szLanguage += "english";
			}
			PlayerPrefs.SetInt( iProfileSelected + "LANGUAGE", m_iCurrLanguage );
		}
		
	    // Load the texture files
		szTextFile += m_szLanguage;
		TextAsset txtAsset = Resources.Load( szTextFile, typeof(TextAsset) ) as TextAsset;
		
 		m_Texts = new Dictionary<string,string>();
		
		XmlTextReader XMLreader = new XmlTextReader( new StringReader(txtAsset.text) );
		XMLreader.XmlResolver = null;
		XMLreader.Read();
		XmlDocument XMLDoc = new XmlDocument();
		XMLDoc.Load( XMLreader );
		
		XmlElement root = (XmlElement)XMLDoc.GetElementsByTagName("texts")[0];
		
		int iNumChild = root.ChildNodes.Count;
		for( int i = 0; i < iNumChild; i++ )
		{
			if( root.ChildNodes[i].NodeType == XmlNodeType.Comment )
				continue;
			
			// Each non-comment child needs id and value attributes; a repeated id makes
			// Dictionary.Add throw.
			string szResourceName = root.ChildNodes[i].Attributes["id"].InnerXml;
			m_Texts.Add( szResourceName, root.ChildNodes[i].Attributes["value"].InnerXml );
		}
		
		root.RemoveAll();
		XMLDoc = null;
		XMLreader.Close();
		XMLreader = null;
		txtAsset = null;
		Resources.UnloadUnusedAssets();
	}	
	
	void WriteBinaryFile()
	{
		Stream st = new FileStream( "Assets//Resources//Languages//" + m_szLanguage + "_bin.txt", FileMode.Create );
		BinaryWriter bw = new BinaryWriter( st );
		
		// Layout: an int32 count, then each id and value as length-prefixed strings, which
		// ReadBinaryFile reads back in the same order.
		bw.Write( m_Texts.Count ); bw.Flush();
		foreach( KeyValuePair<string,string> Pair in m_Texts )
		{
			string szId = Pair.Key;
			string szValue = Pair.Value;
			bw.Write( szId ); bw.Flush();
			bw.Write( szValue ); bw.Flush();
		}

		bw.Close();
	}
	
	void ReadBinaryFile()
	{
		TextAsset txtAsset = Resources.Load( "Languages/" + m_szLanguage + "_bin" ) as TextAsset;
		
		if( !txtAsset )
		{
			Debug.LogWarning("[LocalizationManager: ReadBinaryFile] Es NULL chaval que tu culo huele mal!");
			return;
		}
		
		Stream st = new MemoryStream( txtAsset.bytes );
		BinaryReader br = new BinaryReader( st );
		int iNumElements = br.ReadInt32();
		
		m_Texts = new Dictionary<string,string>( iNumElements );
		
		for( int i = 0; i < iNumElements; i++ )
		{
			string szId = br.ReadString();
			string szValue = br.ReadString();
			
			m_Texts.Add( szId, szValue );
		}

		br.Close();
		txtAsset = null;
		Resources.UnloadUnusedAssets();
	}

	public string Localize( string id )
	{
		// Missing ids come back unchanged, so an untranslated key shows as its id. m_Texts must
		// already be loaded, or this throws.
		if( m_Texts.ContainsKey( id ) )
			return m_Texts[id];
		else
		{
			return id;
		}
	}
}
