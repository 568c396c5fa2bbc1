/*
 * A purchase-button cell for one asset stock. Assigning data redraws count, currency icon, prices,
 * the matching icon child and, for gem adapters, bonus texts. Assigning index recolors the count
 * text and tip images by alternating parity. A click forwards the stock name, totalAmt and the
 * icon container to onClickHandler. The currency icon is loaded from its PrefabLoader on first use
 * and cached after that.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class AssetPurchaseBtnListItemContext : ListItemContext
{
    [SerializeField] PrefabLoader _currencyLoader;
    [SerializeField] Text _textCnt;
    [SerializeField] Text _textPriceFake;
    [SerializeField] Text _textPriceActual;
    [SerializeField] Image[] _tip;
    [SerializeField] Transform _icons;

    [SerializeField] GameObject _areaFake;
    [SerializeField] Text _textFakeCurrency;
    [SerializeField] Color[] _colors;
    [SerializeField] RectTransform _areaFakeRect;
    [SerializeField] RectTransform _areaRealRect;
    [SerializeField] GameObject _areaBonus;
    [SerializeField] Text _textBonusTag;
    [SerializeField] Text _textBonusMultiply;

    /// <summary>
    /// Amount sent on click, rebuilt in each UpdateUI from GetCount and multiplied by the
    /// first-purchase rate for gem adapters. For example, count 100 at rate 2 gives 200. It stays 0
    /// until data has been assigned once.
    /// </summary>
    int totalAmt;


    private UICurrencyIcon _currency;
    /// <summary>
    /// Loads the currency prefab only while the cached component is null, so later reads reuse the
    /// same UICurrencyIcon.
    /// </summary>
    private UICurrencyIcon _Currency
    {
        get
        {
            if (_currency == null)
            {
                _currencyLoader.EnsureLoad();
                _currency = _currencyLoader.GetObject<UICurrencyIcon>();
            }

            return _currency;
        }
    }

    private AssetPurchaseBtnListItemAdapter _data;
    public AssetPurchaseBtnListItemAdapter data
    {
        get
        {
            return _data;
        }
        set
        {
            // Every assignment redraws at once, so the value must be non-null.
            _data = value;
            UpdateUI();
        }
    }

    void UpdateUI()
    {
        _textCnt.text = "x " + data.GetCount();

        _Currency.currency = data.GetCurrency();

        _textPriceFake.text = data.GetPriceFake().ToString();
        _textPriceActual.text = data.GetPriceActual().ToString();

        // For KRW, the plain ToString price texts set above are overwritten with
        // ST.GetDigitGroupingNumber output.
        if (_Currency.currency == Currency.KRW)
        {

            _textPriceFake.text = ST.GetDigitGroupingNumber(data.GetPriceFake());
            _textPriceActual.text = ST.GetDigitGroupingNumber(data.GetPriceActual());
        }

        // When the prices differ, the fake area is shown and the two areas are placed at y 30 and
        // -30 so both are visible. When they are equal, only the real area shows, at y 0. X is
        // taken from localPosition in both branches.
        if (data.GetPriceActual() != data.GetPriceFake())
        {
            _areaFake.SetActive(true);
            _areaFakeRect.anchoredPosition = new Vector2(_areaFakeRect.localPosition.x, 30);
            _areaRealRect.anchoredPosition = new Vector2(_areaRealRect.localPosition.x, -30);
        }
        else
        {
            _areaFake.SetActive(false);
            _areaRealRect.anchoredPosition = new Vector2(_areaRealRect.localPosition.x, 0);
        }

        if (_textFakeCurrency != null)
            _textFakeCurrency.text = PricePrototype.GetCurrencyString(data.GetCurrency());

        var icon = data.GetIconName();
        // Only the child of _icons whose GameObject name equals the icon name stays active. If no
        // name matches, every child is hidden.
        for (int i = 0; i < _icons.childCount; ++i)
            _icons.GetChild(i).gameObject.SetActive(_icons.GetChild(i).name == icon);

        totalAmt = data.GetCount();

        if (_data is AssetGemPurchaseBtnListItemAdapter)
        {
            var gemData = (AssetGemPurchaseBtnListItemAdapter)_data;

            // A positive bonus count replaces the "x N" label with a format that takes the
            // original count and the bonus count.
            if (gemData.GetBonusCount() > 0)
            {
                _textCnt.text = string.Format(ST.Get("formatGemListWithBonous"), gemData.GetOrgCount(), gemData.GetBonusCount());
            }

            var firstPurchaseEventInfoNullable = gemData.GetFirstPurchaseEventInfo();
            // The bonus area is visible exactly when first-purchase event info exists, so cells
            // reused for other gem stocks hide it again.
            _areaBonus.SetActive(firstPurchaseEventInfoNullable.HasValue);

            if(firstPurchaseEventInfoNullable.HasValue)
            {
                int multiplyRate = firstPurchaseEventInfoNullable.Value.GetMultiplyRate();

                _textBonusTag.text = string.Format(ST.Get("formatFirstPurchaseEventTag"), multiplyRate);
                _textBonusMultiply.text = string.Format(ST.Get("formatGemPurchaseMultiply"), multiplyRate);

                totalAmt *= multiplyRate;
            }

        }

    }

    public int _index;
    public int index
    {
        get
        {
            return _index;
        }
        set
        {
            _index = value;

            // Even indices take _colors[0] and odd ones _colors[1]. _colors needs at least two
            // entries, and index must be non-negative because C# % keeps the sign.
            _textCnt.color = _colors[index % 2];

            for (int i = 0; i < _tip.Length; ++i)
                _tip[i].color = _colors[index % 2];
        }
    }

    public Action<string, int, GameObject> onClickHandler;
    public void OnClickBtn()
    {
        // Sends totalAmt rather than the raw count, so any first-purchase multiplier is included.
        // Nothing happens without a handler.
        if (onClickHandler != null)
            onClickHandler(data.GetStockName(), totalAmt, _icons.gameObject);
    }
    

    
}
