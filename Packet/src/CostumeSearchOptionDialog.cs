/*
 * Pairs a search criterion type and value list with a dialog that builds it.
 * CostumeSearchOptionDialog.Init sets up three tabs: stat or dresscode, then tag, then name. Stat
 * is used for normal searches and dresscode when a fashion show stage is given. OnClickSearch
 * turns the active tab's selections into a CostumeSearchOption in searchOpt and closes the dialog.
 * Callers then use IsSatisfiedOption to test each costume and GetUIString to label the filter.
 * Init resets searchOpt to null, so it stays null unless Search is pressed.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;

public class CostumeSearchOption
{
    public enum SearchType
    {
        stat,
        dresscode,
        tag,
        name
    }

    /// <summary>
    /// Stat keys in button order. Index i here matches _statButtons[i], and the dresscode mode
    /// checks this list to tell stat values from tag values.
    /// </summary>
    public static List<string> stats = new List<string> { "pu", "sx", "el", "cu", "ne", "ac", "si", "sp" };

    public SearchType searchType;
    public List<string> searchValues = new List<string>();

    /// <summary>
    /// Returns true only when the costume meets every value in searchValues. With no values the
    /// stat, dresscode and tag modes return true.
    /// </summary>
    public bool IsSatisfiedOption(string costumeId)
    {
        var costume = Def.costumeDefinition.costumes[costumeId];

        switch(searchType)
        {
            // Each stat value must match one of the first Count / 2 stat entries, and that entry's
            // value must be above zero.
            case SearchType.stat:
            for(var i = 0; i < searchValues.Count; i++)
            {
                // A costume with no stats fails as soon as any stat value is searched.
                if(costume.stats == null) return false;
                bool isSatisfied = false;
                for (var j = 0; j < costume.stats.Count / 2; j++)
                {
                    if (searchValues[i] == costume.stats[j].stat.ToString() && costume.stats[j].val > 0)
                    {
                        isSatisfied = true;
                        break;
                    }
                }
                if(!isSatisfied)
                {
                    return false;
                }
            }
            return true;

        // Values found in the stats list are checked like stat searches. Any other value must
        // appear in the costume's tags.
        case SearchType.dresscode:
            for(var i = 0; i < searchValues.Count; i++)
            {
                if(costume.stats == null) return false;
                bool isSatisfied = false;
                if(stats.Contains(searchValues[i])) {
                    for (var j = 0; j < costume.stats.Count / 2; j++)
                    {
                        if (searchValues[i] == costume.stats[j].stat.ToString() && costume.stats[j].val > 0)
                        {
                            isSatisfied = true;
                            break;
                        }
                    }
                    if (!isSatisfied)
                    {
                        return false;
                    }
                } else
                {
                    if(!costume.tag.Contains(searchValues[i]))
                    {
                        return false;
                    }
                }
            }
            return true;

        case SearchType.tag:
            for(var i = 0; i < searchValues.Count; i++)
            {
                if(!costume.tag.Contains(searchValues[i]))
                {
                    return false;
                }
            }
            return true;

        // Only the first value is used, as a case-sensitive substring of the localized costume
        // name. An empty list throws here.
        case SearchType.name:
            var costumeName = ST.GetCostumeName(costumeId);
            var tokens = searchValues[0];
            return costumeName.Contains(tokens);

        default:
            return false;
        }
    }

    /// <summary>
    /// Joins the localized label of each value with single spaces. Stats use ST.Get, tags use
    /// ST.GetPartName, and name searches use the raw text.
    /// </summary>
    public string GetUIString()
    {
        var builder = new System.Text.StringBuilder();
        for(var i = 0; i < searchValues.Count; i++)
        {
            switch(searchType)
            {
                case SearchType.stat:
                    builder.Append(ST.Get(searchValues[i]));
                    break;
                case SearchType.dresscode:
                    if(stats.Contains(searchValues[i])) {
                        builder.Append(ST.Get(searchValues[i]));
                    } else {
                        builder.Append(ST.GetPartName(searchValues[i]));
                    }
                    break;
                case SearchType.tag:
                    builder.Append(ST.GetPartName(searchValues[i]));
                    break;
                case SearchType.name:
                    builder.Append(searchValues[i]);
                    break;
            }
            
            if(i < searchValues.Count - 1) builder.Append(" ");
        }
        return builder.ToString();
    }
}

public class CostumeSearchOptionDialog : ModalPanel {
	[SerializeField] Button[] _statButtons;
    [SerializeField] ListItemSource _items_tag;
	[SerializeField] ListItemSource _items_dresscode;
	[SerializeField] InputField _input_name;

    /// <summary>
    /// Tab panels in tab index order. In fashion show mode index 0 is the dresscode panel,
    /// otherwise it is the stat panel.
    /// </summary>
    List<GameObject> tab_objs;

	public CostumeSearchOption searchOpt;
    /// <summary>
    /// True when Init received a stage. It decides whether tab 0 builds a dresscode or a stat
    /// search.
    /// </summary>
    bool isFashionShowMode;
    /// <summary>
    /// Set by OnClickTab. OnClickSearch reads it to decide which tab's selections to collect.
    /// </summary>
    int selectedTab = -1;
    
    protected override void Awake() {
        base.Awake();

        this._items_tag.Binder = delegate(int index, ListItemContext gameObject, object dataObject) {
            var listItemContext = gameObject as CostumeTagListItemForSearchContext;
            listItemContext.data = dataObject as CostumeTagListItemForSearchContext.DataPrototype;
            listItemContext.index = index;
            listItemContext.onClickHandler = this.OnClickTag;
        };
        this._items_dresscode.Binder = delegate (int index, ListItemContext gameObject, object dataObject)
        {
            var listItemContext = gameObject as CostumeTagListItemForSearchContext;
            listItemContext.data = dataObject as CostumeTagListItemForSearchContext.DataPrototype;
            listItemContext.index = index;
            listItemContext.onClickHandler = this.OnClickDresscode;
        };
    }

    /// <summary>
    /// Builds the tab list and the choices for the given category and stage. It finishes with tab 0
    /// shown and searchOpt cleared.
    /// </summary>
    public void Init(string category, TasteCatchStagePrototype stageProto) {
        transform.Find("dresscode-obj").gameObject.SetActive(true);
        transform.Find("tag-obj").gameObject.SetActive(true);
        
        tab_objs = new List<GameObject>();
        if(stageProto != null)
        {
            isFashionShowMode = true;
            tab_objs.Add(transform.Find("dresscode-obj").gameObject);
            tab_objs.Add(transform.Find("tag-obj").gameObject);
            tab_objs.Add(transform.Find("name-obj").gameObject);

            this._items_dresscode.Clear();
            // Dresscode choices start with the stage's scored stats. Then come the bonus condition
            // tags that are not costume category keys, each added once.
            for(var i = 0; i < stageProto.statScore.Count; i++)
            {
                this._items_dresscode.Add(new CostumeTagListItemForSearchContext.DataPrototype(stageProto.statScore[i].ToString()));
            }
            List<string> presentedTags = new List<string>(Def.costumeDefinition.category.Keys);
            for(var i = 0; i < stageProto.bonusScore.Count; i++)
            {
                var tags = Def.tasteCatchDefinition.conditions[stageProto.bonusScore[i].cond].tag;
                for(var j = 0; j < tags.Count; j++)
                {
                    if(!presentedTags.Contains(tags[j]))
                    {
                        this._items_dresscode.Add(new CostumeTagListItemForSearchContext.DataPrototype(tags[j]));
                        presentedTags.Add(tags[j]);
                    }
                }
            }
        } else
        {
            isFashionShowMode = false;
            tab_objs.Add(transform.Find("stat-obj").gameObject);
            tab_objs.Add(transform.Find("tag-obj").gameObject);
            tab_objs.Add(transform.Find("name-obj").gameObject);

            for(int i = 0; i < CostumeSearchOption.stats.Count; i++)
            {
                // GetComponentsInChildren without includeInactive skips inactive objects, so
                // Selected is turned on briefly to relabel its text too, then turned off.
                _statButtons[i].transform.Find("Selected").gameObject.SetActive(true);

                var statTexts = this._statButtons[i].GetComponentsInChildren<Text>();
                foreach(var text in statTexts)
                {
                    text.text = ST.Get(CostumeSearchOption.stats[i]);
                }

                _statButtons[i].transform.Find("Selected").gameObject.SetActive(false);
            }
        }
        

        this._items_tag.Clear();
        if(Def.costumeDefinition.searchTags.ContainsKey(category))
        {
            for(var i = 0; i < Def.costumeDefinition.searchTags[category].Count; i++)
            {
                this._items_tag.Add(new CostumeTagListItemForSearchContext.DataPrototype(Def.costumeDefinition.searchTags[category][i]));
            }
        }

        this.transform.Find("dresscode-obj").gameObject.SetActive(false);
        this.transform.Find("stat-obj").gameObject.SetActive(false);

        // Starts at 1, so the tab 0 panel is not activated here. Each later panel's first tab
        // button gets the dresscode or stat label.
        for(int i = 1; i < tab_objs.Count; ++i)
        {
            tab_objs[i].SetActive(true);
            tab_objs[i].transform.Find("tabBtn-grid/familyTabBtn1").GetComponentInChildren<Text>().text = isFashionShowMode ? ST.Get("CostumeSearchOptionDialog_Dresscode") : ST.Get("CostumeSearchOptionDialog_Stat");
        }
        OnClickTab(0);
		
		searchOpt = null;
    }

    /// <summary>
    /// Shows only the panel at idx. The name tab also focuses the input field.
    /// </summary>
    public void OnClickTab(int idx)
    {
        for(var i = 0; i < tab_objs.Count; i++)
        {
            tab_objs[i].SetActive(i == idx);
        }

        switch(idx)
        {
            case 0:
                break;
            case 1:
                break;
            case 2:
				_input_name.Select();
                break;
        }
        selectedTab = idx;
    }

    /// <summary>
    /// Stat buttons come in pairs 0/1, 2/3 and so on, and sibIdx is the partner: idx 4 gives 5, idx
    /// 5 gives 4. Clicking a selected button clears it. Selecting one clears its partner, so at
    /// most one of each pair is on.
    /// </summary>
    public void OnClickStat(int idx)
    {
        int sibIdx = idx % 2 == 0 ? idx +1 : idx - 1;

        // The Selected child's active state is the only record of a stat button's selection.
        if(_statButtons[idx].transform.Find("Selected").gameObject.activeInHierarchy)
        {
            _statButtons[idx].transform.Find("Selected").gameObject.SetActive(false);
        }
        else
        {
            _statButtons[idx].transform.Find("Selected").gameObject.SetActive(true);
            _statButtons[sibIdx].transform.Find("Selected").gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Builds a new option from the active tab's selections, then closes the dialog. If no tab is
    /// active, the option keeps its default type and no values.
    /// </summary>
    public void OnClickSearch()
    {
		searchOpt = new CostumeSearchOption();
        switch (selectedTab)
        {
            case 0:
                if(isFashionShowMode)
                {
                    searchOpt.searchType = CostumeSearchOption.SearchType.dresscode;
                    for(var i = 0; i < _items_dresscode.Count; i++)
                    {
                        var tagObj = _items_dresscode[i] as CostumeTagListItemForSearchContext.DataPrototype;
                        if (tagObj.select) searchOpt.searchValues.Add(tagObj.tagText);
                    }
                }
                else
                {
                    searchOpt.searchType = CostumeSearchOption.SearchType.stat;
                    for (var i = 0; i < _statButtons.Length; i++)
                    {
                        if (_statButtons[i].transform.Find("Selected").gameObject.activeInHierarchy)
                            searchOpt.searchValues.Add(CostumeSearchOption.stats[i]);
                    }
                }
                break;
            case 1:
                searchOpt.searchType = CostumeSearchOption.SearchType.tag;
                for (var i = 0; i < _items_tag.Count; i++)
                {
                    var tagObj = _items_tag[i] as CostumeTagListItemForSearchContext.DataPrototype;
                    if (tagObj.select) searchOpt.searchValues.Add(tagObj.tagText);
                }
                break;
            case 2:
                searchOpt.searchType = CostumeSearchOption.SearchType.name;
                // The name text is added as typed, even when it is empty.
                searchOpt.searchValues.Add(_input_name.text);
                break;
        }


		UI.Disappear(this);
    }

    /// <summary>
    /// Flips the tag's select flag and writes the entry back, so the list redraws it.
    /// </summary>
    private void OnClickTag(int idx)
    {
        var list_data = _items_tag[idx] as CostumeTagListItemForSearchContext.DataPrototype;
        list_data.select = !list_data.select;
        _items_tag[idx] = list_data;
    }

    private void OnClickDresscode(int idx)
    {
        var list_data = _items_dresscode[idx] as CostumeTagListItemForSearchContext.DataPrototype;
        list_data.select = !list_data.select;
        _items_dresscode[idx] = list_data;
    }
}
