/*
 * Displays one bonus line of a reward breakdown. Assigning data first hides all three bonus icons,
 * then shows the one that matches the type and writes the percentage into its t-pct child.
 * NewBrand and Level rows format contentNumber through a localized string, while Fever rows show
 * feverDesc directly. That is why DataPrototype has one constructor for each kind.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class RewardBonusListItemContext : ListItemContext
{
    [SerializeField]
    GameObject _newBrandObj;    //ニューブランド報酬
    [SerializeField]
    GameObject _feverObj;       //フィーバー報酬
    [SerializeField]
    GameObject _levelObj;       //レベルアップ報酬
    [SerializeField]
    Text _labelContent;         //内容解説

    public enum Type {
        NewBrand = 0,
        Level = 1,
        Fever = 2,
    }

    public struct DataPrototype
    {
        public Type type;
        public float pct;
        public int contentNumber;
        public string feverDesc;
        /// <summary>
        /// Used for NewBrand and Level rows. feverDesc is set to null so every struct field is
        /// assigned.
        /// </summary>
        public DataPrototype(Type type, float pct, int contentNumber)
        {
            this.type = type;
            this.pct = pct;
            this.contentNumber = contentNumber;
            feverDesc = null;
        }
        /// <summary>
        /// Used for Fever rows. contentNumber is zeroed and not read for this type.
        /// </summary>
        public DataPrototype(Type type, float pct, string feverDesc)
        {
            this.type = type;
            this.pct = pct;
            contentNumber = 0;
            this.feverDesc = feverDesc;
        }
    }

    /// <summary>
    /// Write-only. The assigned value is not stored.
    /// </summary>
    public DataPrototype data
    {
        set
        {
            // Hiding all three icons first means a reused row never keeps the previous type's
            // icon. A type outside the three cases leaves them all hidden and _labelContent
            // unchanged.
            _newBrandObj.SetActive(false);
            _feverObj.SetActive(false);
            _levelObj.SetActive(false);
            switch (value.type)
            {
                case Type.NewBrand:
                    //ニューブランド報酬
                    _newBrandObj.SetActive(true);
                    // pct uses float's default ToString, so 1.5 shows as "1.5". No percent sign is
                    // added here.
                    _newBrandObj.transform.Find("t-pct").GetComponent<Text>().text = value.pct.ToString();
                    _labelContent.text = string.Format(ST.Get("newBrandBonusFormat"), value.contentNumber);
                    break;
                case Type.Level:
                    //レベル報酬
                    _levelObj.SetActive(true);
                    _levelObj.transform.Find("t-pct").GetComponent<Text>().text = value.pct.ToString();
                    _labelContent.text = string.Format(ST.Get("levelBonusFormat"), value.contentNumber);
                    break;
                case Type.Fever:
                    //フィーバー報酬
                    _feverObj.SetActive(true);
                    _feverObj.transform.Find("t-pct").GetComponent<Text>().text = value.pct.ToString();
                    _labelContent.text = value.feverDesc;
                    break;
            }
        }
    }
    
}
