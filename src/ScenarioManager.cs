/*
 * Loads nine asset bundles of ScenarioData (easy, medium and hard lists for the base, stage four
 * and stage five sets) plus an XML file of per-stage tier percentages, and builds random match
 * playlists from them. Awake starts every load, and the callbacks fill the lists and mScenarioData
 * as the results arrive, so callers should wait for IsReady. GetRandomScenarios and
 * GetRandomEasyScenarios emit MatchScenarioData pairs of a list ID and an index into that list.
 * GetScenarioData later resolves such a pair back to the asset. The XML is reloaded whenever
 * UpdateManager reports a new copy.
 */
using UnityEngine;
using System.Collections.Generic;
using SelneRa;

public class ScenarioManager : WaitList
{
    /// <summary>
    /// Each list stays null until its bundle finishes loading with at least one asset, so a null
    /// list means "not loaded", and a loaded list is never empty.
    /// </summary>
    [System.NonSerialized]
    public List<ScenarioData> _EasyList;
    [System.NonSerialized]
    public List<ScenarioData> _MediumList;
    [System.NonSerialized]
    public List<ScenarioData> _HardList;

    [System.NonSerialized]
    public List<ScenarioData> _Stage4EasyList;
    [System.NonSerialized]
    public List<ScenarioData> _Stage4MediumList;
    [System.NonSerialized]
    public List<ScenarioData> _Stage4HardList;

    public List<ScenarioData> _Stage5EasyList;
    [System.NonSerialized]
    public List<ScenarioData> _Stage5MediumList;
    [System.NonSerialized]
    public List<ScenarioData> _Stage5HardList;

    /// <summary>
    /// These IDs tag which list a playlist entry indexes, and GetScenarioData matches them in
    /// order. With the defaults 0 to 8 they are distinct. If two were made equal, entries would
    /// resolve against whichever list is checked first.
    /// </summary>
    public int _EasyID;
    public int _MediumID = 1;
    public int _HardID = 2;

    public int _Stage4EasyID = 3;
    public int _Stage4MediumID = 4;
    public int _Stage4HardID = 5;

    public int _Stage5EasyID = 6;
    public int _Stage5MediumID = 7;
    public int _Stage5HardID = 8;

    /// <summary>
    /// Each path is both the bundle to load and the key OnScenariosLoaded compares the callback URL
    /// against to pick a list, so the paths must differ.
    /// </summary>
    public string _EasyAssetPath = "easyscenarios.unity3d";
    public string _MediumAssetPath = "mediumscenarios.unity3d";
    public string _HardAssetPath = "hardscenarios.unity3d";
    public string _Stage4EasyAssetPath = "stage4easy.unity3d";
    public string _Stage4MediumAssetPath = "stage4medium.unity3d";
    public string _Stage4HardAssetPath = "stage4hard.unity3d";
    public string _Stage5EasyAssetPath = "stage5easy.unity3d";
    public string _Stage5MediumAssetPath = "stage5medium.unity3d";
    public string _Stage5HardAssetPath = "stage5hard.unity3d";

    /// <summary>
    /// Set in Awake, so the most recently awoken instance wins.
    /// </summary>
    public static ScenarioManager pInstance = null;

    /// <summary>
    /// A lower bound on playlist length, not an exact size; see the loop in GetRandomScenarios.
    /// </summary>
    public int  _TotalScenarios = 60;

    /// <summary>
    /// Null until the XML loads. Its _TierData holds one entry per Stage with the easy, medium and
    /// hard counts.
    /// </summary>
    MultiplayerScenarioData mScenarioData;
	// Use this for initialization
	void Awake () 
    {
        pInstance = this;

        // All nine loads share one callback, which tells them apart by URL. Completion order is
        // not fixed, so any list may still be null when another is ready.
        ResourceManager.Load(_EasyAssetPath, OnScenariosLoaded, ResourceManager.ResourceType.AssetBundle, null, true, false);
        ResourceManager.Load(_MediumAssetPath, OnScenariosLoaded, ResourceManager.ResourceType.AssetBundle, null, true, false);
        ResourceManager.Load(_HardAssetPath, OnScenariosLoaded, ResourceManager.ResourceType.AssetBundle, null, true, false);

        ResourceManager.Load(_Stage4EasyAssetPath, OnScenariosLoaded, ResourceManager.ResourceType.AssetBundle, null, true, false);
        ResourceManager.Load(_Stage4MediumAssetPath, OnScenariosLoaded, ResourceManager.ResourceType.AssetBundle, null, true, false);
        ResourceManager.Load(_Stage4HardAssetPath, OnScenariosLoaded, ResourceManager.ResourceType.AssetBundle, null, true, false);

        ResourceManager.Load(_Stage5EasyAssetPath, OnScenariosLoaded, ResourceManager.ResourceType.AssetBundle, null, true, false);
        ResourceManager.Load(_Stage5MediumAssetPath, OnScenariosLoaded, ResourceManager.ResourceType.AssetBundle, null, true, false);
        ResourceManager.Load(_Stage5HardAssetPath, OnScenariosLoaded, ResourceManager.ResourceType.AssetBundle, null, true, false);
		LoadXML ("multiplayer_scenario_data.xml");
		// On an update only the XML is fetched again; the scenario bundles are not reloaded.
		UpdateManager.AddUpdateListener ("multiplayer_scenario_data.xml", OnUpdateAvailable);
    }

	void OnUpdateAvailable(string assetName){
		LoadXML (assetName);
	}

	void LoadXML(string fileName){
		ResourceManager.Load (fileName, OnEnergyDataLoaded, ResourceManager.ResourceType.Text, null, true, false);
	}
	void OnEnergyDataLoaded(ResourceEvent inEvent, string inURL, object inObject, object inUserdata) {
		if (inEvent == ResourceEvent.COMPLETE) {
			// Only a COMPLETE event replaces the data. Other events leave the previous
			// mScenarioData in place, so a failed reload keeps the old tiers.
			mScenarioData = Utilities.DeserializeFromXml<MultiplayerScenarioData>((string)inObject, inURL, true);
		}
	}

    void OnScenariosLoaded(ResourceEvent inEvent, string inUrl, object inObj, object inData)
    { 
        if(inEvent == ResourceEvent.COMPLETE)
        {
            ScenarioData[] data = ((AssetBundle)inObj).LoadAllAssets<ScenarioData>();
            // An empty or missing asset array leaves the matching list null, which keeps IsReady
            // false for a base list.
            if(data != null && data.Length > 0)
            {
                // A URL matching none of the paths is silently ignored.
                if(inUrl == _EasyAssetPath)
                {
                    _EasyList = new List<ScenarioData>(data);
                }
                else if(inUrl == _MediumAssetPath)
                {
                    _MediumList = new List<ScenarioData>(data);
                }
                else if(inUrl == _HardAssetPath)
                {
                    _HardList = new List<ScenarioData>(data);
                }

                else if(inUrl == _Stage4EasyAssetPath)
                {
                    _Stage4EasyList = new List<ScenarioData>(data);
                }
                else if(inUrl == _Stage4MediumAssetPath)
                {
                    _Stage4MediumList = new List<ScenarioData>(data);
                }
                else if(inUrl == _Stage4HardAssetPath)
                {
                    _Stage4HardList = new List<ScenarioData>(data);
                }

                else if(inUrl == _Stage5EasyAssetPath)
                {
                    _Stage5EasyList = new List<ScenarioData>(data);
                }
                else if(inUrl == _Stage5MediumAssetPath)
                {
                    _Stage5MediumList = new List<ScenarioData>(data);
                }
                else if(inUrl == _Stage5HardAssetPath)
                {
                    _Stage5HardList = new List<ScenarioData>(data);
                }

            }
        }
        else if(inEvent == ResourceEvent.ERROR)
        { 
            Debug.LogError("Erron loading : " + inUrl);
        }
    }

    public override bool IsReady()
    {
        // Only the base lists are required. Missing stage four or five lists are handled by the
        // fallback in GetRandomScenarios.
        return (mScenarioData != null && _EasyList != null && _MediumList != null && _HardList != null);
    }

    public List<MatchScenarioData> GetRandomScenarios(Stage inStage)
    {
        if(mScenarioData != null && mScenarioData._TierData != null)
        {
            List<MatchScenarioData> retval = new List<MatchScenarioData>();

            // The tier is looked up with the requested stage before any fallback. A stage four or
            // five request that falls back still uses its own tier's counts, applied to the base
            // lists.
            TierScenarioData _TierData = mScenarioData._TierData.Find(p => p.Stage == inStage);

            if(_TierData != null)
            {
                // A stage four or five whose bundles have not loaded draws from the base lists.
                if((inStage == Stage.OverSea && (_Stage4EasyList == null || _Stage4MediumList == null || _Stage4HardList == null))
                    || (inStage == Stage.SnowCliff && (_Stage5EasyList == null || _Stage5MediumList == null || _Stage5HardList == null)))
                {
                    inStage = Stage.Underground;
                }
                // Each pass appends a full block of easy, then medium, then hard entries, so the
                // length is the first multiple of the per-pass sum that reaches _TotalScenarios.
                // With counts 20/20/10, one pass gives 50, which is below 60, so a second pass
                // runs and the result holds 100 entries. With 50/30/20, a single pass gives 100.
                while(retval.Count < _TotalScenarios)
                {
                    for(int i = 0;i < _TierData.EasyPercentage;++i)
                    {
                        MatchScenarioData _Data = new MatchScenarioData();
                        // The comparison relies on the Stage enum order. Every stage up to
                        // Underground, including a fallback stage, uses the base lists.
                        if(inStage <= Stage.Underground)
                        {
                            _Data.MatchID = this._EasyID;
                            // The integer Random.Range excludes its upper bound, so the index is
                            // always a valid position in the list.
                            _Data.ScenarioID = Random.Range(0,this._EasyList.Count);
                        }
                        else if(inStage == Stage.OverSea)
                        {
                            _Data.MatchID = this._Stage4EasyID;
                            _Data.ScenarioID = Random.Range(0,this._Stage4EasyList.Count);
                        }
                        else if(inStage == Stage.SnowCliff)
                        {
                            _Data.MatchID = this._Stage5EasyID;
                            _Data.ScenarioID = Random.Range(0,this._Stage5EasyList.Count);
                        }
                        retval.Add(_Data);
                    }

                    for(int i = 0;i < _TierData.MediumPercentage;++i)
                    {
                        MatchScenarioData _Data = new MatchScenarioData();
                        if(inStage <= Stage.Underground)
                        {
                            _Data.MatchID = this._MediumID;
                            _Data.ScenarioID = Random.Range(0,this._MediumList.Count);
                        }
                        else if(inStage == Stage.OverSea)
                        {
                            _Data.MatchID = this._Stage4MediumID;
                            _Data.ScenarioID = Random.Range(0,this._Stage4MediumList.Count);
                        }
                        else if(inStage == Stage.SnowCliff)
                        {
                            _Data.MatchID = this._Stage5MediumID;
                            _Data.ScenarioID = Random.Range(0,this._Stage5MediumList.Count);
                        }
                        retval.Add(_Data);
                    }

                    for(int i = 0;i < _TierData.HardPercentage;++i)
                    {
                        MatchScenarioData _Data = new MatchScenarioData();
                        if(inStage <= Stage.Underground)
                        {
                            _Data.MatchID = this._HardID;
                            _Data.ScenarioID = Random.Range(0,this._HardList.Count);
                        }
                        else if(inStage == Stage.OverSea)
                        {
                            _Data.MatchID = this._Stage4HardID;
                            _Data.ScenarioID = Random.Range(0,this._Stage4HardList.Count);
                        }
                        else if(inStage == Stage.SnowCliff)
                        {
                            _Data.MatchID = this._Stage5HardID;
                            _Data.ScenarioID = Random.Range(0,this._Stage5HardList.Count);
                        }
                        retval.Add(_Data);
                    }
                }
                // The entries were added in difficulty blocks, so the shuffle mixes the
                // difficulties across the playlist.
                retval.ShuffleList<MatchScenarioData>();

                return retval;
            }
        }

        // Returned when the XML has not loaded or no tier exists for the stage.
        return null;
    }

    public List<MatchScenarioData> GetRandomEasyScenarios(Stage inStage)
    {
        if(mScenarioData != null && mScenarioData._TierData != null)
        {
            List<MatchScenarioData> retval = new List<MatchScenarioData>();

            TierScenarioData _TierData = mScenarioData._TierData.Find(p => p.Stage == inStage);

            if(_TierData != null)
            {
                // The stage chooses only the batch size through EasyPercentage. Entries always
                // come from the base easy list with _EasyID. With EasyPercentage 25 the loop stops
                // at 75 entries. No shuffle is done, since every entry has the same ID.
                while(retval.Count < _TotalScenarios)
                {
                    for(int i = 0;i < _TierData.EasyPercentage;++i)
                    {
                        MatchScenarioData _Data = new MatchScenarioData();
                        _Data.MatchID = this._EasyID;
                        _Data.ScenarioID = Random.Range(0,this._EasyList.Count);
                        retval.Add(_Data);
                    }
                }
                return retval;
            }
        }

        return null;
    }

    public ScenarioData GetScenarioData(MatchScenarioData inIndices)
    {
        // A ScenarioID at or past the end of the matched list fails that branch and, with distinct
        // IDs, ends at the null return below.
        if(inIndices.MatchID == _EasyID && _EasyList.Count > inIndices.ScenarioID)
        {
            return _EasyList[inIndices.ScenarioID];
        }
        else if(inIndices.MatchID == _MediumID && _MediumList.Count > inIndices.ScenarioID)
        {
            return _MediumList[inIndices.ScenarioID];
        }
        else if(inIndices.MatchID == _HardID && _HardList.Count > inIndices.ScenarioID)
        {
            return _HardList[inIndices.ScenarioID];
        }

        else if(inIndices.MatchID == _Stage4EasyID && _Stage4EasyList.Count > inIndices.ScenarioID)
        {
            return _Stage4EasyList[inIndices.ScenarioID];
        }
        else if(inIndices.MatchID == _Stage4MediumID && _Stage4MediumList.Count > inIndices.ScenarioID)
        {
            return _Stage4MediumList[inIndices.ScenarioID];
        }
        else if(inIndices.MatchID == _Stage4HardID && _Stage4HardList.Count > inIndices.ScenarioID)
        {
            return _Stage4HardList[inIndices.ScenarioID];
        }

        else if(inIndices.MatchID == _Stage5EasyID && _Stage5EasyList.Count > inIndices.ScenarioID)
        {
            return _Stage5EasyList[inIndices.ScenarioID];
        }
        else if(inIndices.MatchID == _Stage5MediumID && _Stage5MediumList.Count > inIndices.ScenarioID)
        {
            return _Stage5MediumList[inIndices.ScenarioID];
        }
        else if(inIndices.MatchID == _Stage5HardID && _Stage5HardList.Count > inIndices.ScenarioID)
        {
            return _Stage5HardList[inIndices.ScenarioID];
        }
        return null;
    }
}
