/*
 * Loads the stage list from the levels XML resource once at Awake and keeps it across scene loads,
 * so callers can ask for the stage count and stage data. Each stage holds a circle count, a ball
 * count and an ordered list of moves. Each move names a circle and a number of slots.
 */
using UnityEngine;
using System.Xml;
using System.IO;
using System.Collections.Generic;

public class LevelManager : MonoBehaviour
{
	public struct SMovementsData
	{
		public int iSlotMoves;
		public int iCircle;
	};

	public struct SStageData
	{
		public int iNumBalls;
		public int iNumCercles;
		public List<SMovementsData> Moves;
	};

	private List<SStageData> m_Levels;

	void Awake()
	{
		DontDestroyOnLoad( this );

		ParseLevelData();
	}

	void ParseLevelData()
	{
		TextAsset txtAsset = Resources.Load( "levels" ) as TextAsset;
		XmlTextReader XMLreader = new XmlTextReader( new StringReader(txtAsset.text) );
		// With no resolver, external entities and DTDs referenced by the file are not fetched.
		XMLreader.XmlResolver = null;
		XMLreader.Read();
		XmlDocument XMLDoc = new XmlDocument();
		XMLDoc.Load( XMLreader );
		
		XmlElement root = (XmlElement)XMLDoc.GetElementsByTagName("levels")[0];
		
		XmlNodeList list = root.ChildNodes;
		
		Debug.Log( "=====> Going to parse levels.xml " + root.ChildNodes.Count );
		m_Levels = new List<SStageData> ();
		
		for( int i = 0; i < list.Count; i++)
		{
			XmlNode node = list[i];
			
			if( node.NodeType == XmlNodeType.Comment )
				continue;
			
			Debug.Log( "Parsing Stages " + ( i + 1) );
			// Stages with no child nodes are skipped, so a stage's index counts only the stages
			// that were added, not its position in the file.
			if( node.ChildNodes.Count > 0 )
			{
				SStageData Data = new SStageData();
				Data.iNumCercles = System.Convert.ToInt32(node.Attributes["num_circles"].InnerXml);
				Data.iNumBalls = System.Convert.ToInt32(node.Attributes["num_balls"].InnerXml);
				
				Data.Moves = new List<SMovementsData>();
				for( int j = 0; j < node.ChildNodes.Count; j++ )
				{
					XmlNode node2 = node.ChildNodes[j];
					
					if( node2.NodeType == XmlNodeType.Comment )
						continue;
					
					SMovementsData Move = new SMovementsData();
					
					// Every non-comment child must carry circle and slots attributes; a missing
					// one throws and aborts the whole load.
					Move.iCircle = System.Convert.ToInt32(node2.Attributes["circle"].InnerXml);
					Move.iSlotMoves = System.Convert.ToInt32(node2.Attributes["slots"].InnerXml);
					
					Data.Moves.Add( Move );
				}
				m_Levels.Add( Data );
			}
		}
		
		txtAsset = null;
		Resources.UnloadUnusedAssets();
		
		Debug.Log( "LevelManager loaded. Number of levels read: " + m_Levels.Count);
	}
	
	void PrintDebug()
	{
		Debug.Log( "=============== Debug Print Stages ===========================" );
		for( int i = 0; i < m_Levels.Count; i++ )
		{
			for( int j = 0; j < m_Levels[i].Moves.Count; j++ )
			{
				Debug.Log( "Stage " + (i+1) + ": circles " + m_Levels[i].Moves[j].iCircle + ", moves " + m_Levels[i].Moves[j].iSlotMoves ); 
			}
		}
		Debug.Log( "==============================================================" );
	}
	
	public int GetNumStages()
	{
		return m_Levels.Count;
	}

	public SStageData GetStageData( int iStageIdx )
	{
		// An index at or past the count yields a default struct with zero counts and a null Moves
		// list.
		if( iStageIdx < m_Levels.Count )
			return m_Levels[iStageIdx];

		return new SStageData();
	}
}
