/*
 * Shows one pictorial slot's saved image and offers three actions: making it the represent
 * pictorial, shooting a new one in the studio panel, and sharing it. Awake records the
 * take-picture button's starting position, which Init later restores, so Init must run after
 * Awake. Init also caches the slot index, texture and data that every click handler reads
 * afterwards.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class PictorialSelectPanel : PanelContext
{
	[SerializeField] private RawImage _texture;
	[SerializeField] private Button _setRepresentButton;
	[SerializeField] private Text _notSetMessage;
	[SerializeField] private Button _takePictureButton;
	[SerializeField] private Button _snsShareButton;

	private Vector3 takePictureButtonOriginalLocalPosition;

	private int index;
	private Texture2D texture;
	private PictorialMyItemContext.Data data;

	public PictorialSelectPanel()
	{
		_showStatusBar = false;
		_useLoadingCover = false;
	}

	protected override void Awake()
	{
		base.Awake();
		takePictureButtonOriginalLocalPosition = _takePictureButton.transform.localPosition;
	}

	public override bool IsLogicalSubPanel()
	{
		return true;
	}

	public void Init(PictorialMyItemContext.Data data)
	{
		this.index = data.index;
		this.texture = data.texture;
		this.data = data;
		_notSetMessage.gameObject.SetActive(texture == null);
		if (texture != null)
		{
			_texture.gameObject.SetActive(true);
			_notSetMessage.gameObject.SetActive(false);
			_texture.texture = this.texture;
			// The button is disabled when this slot is already the represent one; for example,
			// RepresentPictorialIdx 2 with index 2 leaves it off.
			_setRepresentButton.interactable = GameData.RepresentPictorialIdx != index;
			_takePictureButton.transform.localPosition = takePictureButtonOriginalLocalPosition;
			_snsShareButton.interactable = true;
		}
		else
		{
			_texture.gameObject.SetActive(false);
			_notSetMessage.gameObject.SetActive(true);
			// An empty slot has nothing to mark or share, so only the take-picture button stays
			// usable.
			_setRepresentButton.interactable = false;
			_snsShareButton.interactable = false;
		}
	}

	public void OnClickSetRepresentPictorial()
	{
		new Packet.PictorialSetRepresent(index).Send(delegate(Packet.PictorialSetRepresent.ReceiveData r)
		{
			// The state is checked again after the server reply, then this panel closes.
			_setRepresentButton.interactable = GameData.RepresentPictorialIdx != index;
			UI.Disappear(this);
		});
	}

	public void OnClickTakePictorial()
	{
		// Shooting needs at least ptTicketCountForTakeShoot tickets; for example, needing 1 while
		// holding 0 shows the error and opens nothing.
		if (GameData.Account.ptTicket < Def.pictorialDefinition.ptTicketCountForTakeShoot)
		{
			UI.ShowMessageBoxST("ErrorNotEnoughPictorialTicket");
		}
		else
		{
			Action toStudio = () =>
			{
				UI.Appear<PictorialStudioPanel>(p =>
				{
					p.SlotIndex = this.index;
				},
				null,
				(panel) =>
				{
					// This select panel is removed from the stack only after the studio panel has
					// appeared.
					UI.RemovePanelInStack(this);
				});
			};

			// An active image means the slot already holds a picture, so replacing it must be
			// confirmed before the studio opens.
			if (_texture.gameObject.activeInHierarchy)
			{
				UI.ShowMessageBoxST("PictorialReplaceConfirm", toStudio, true);
			}
			else
			{
				toStudio();
			}
		}
	}

	public void OnClickSnSShare()
	{
		// Banned pictorials cannot be shared. Otherwise the share dialog gets the cached texture
		// and the pictorial URL.
		if (data.ban)
		{
			UI.ShowMessageBoxST("CantShareBannedPictorial");
		}
		else
		{
			UI.Appear<SnSShareConfirmPanel>(p =>
			{
				p.Init(this.texture, "kakaoMsgForPictorialShare",
				SNSShareDialog.ShareReason.Pictorial, this.data.pictorialUrl, true);
			});
		}
	}
}
