/*
 * Extends the NGUI input field so that, while it is being edited, it moves to fixed anchor
 * offsets, scales up 1.5 times and shows a backdrop sprite. Leaving the field or finishing input
 * restores the saved anchors and scale and hides the backdrop.
 */
using UnityEngine;
public class PTSInput : UIInput
{
	private int _aTop;
	private int _aBottom;
	private GameObject _back;
	private bool _edit;
	private string _original;
	
	public bool IsEdit()
	{
		return _edit;
	}
	
	#region Events
	/// <summary>
	/// The original anchor offsets are saved on selection and restored on deselection, so every
	/// deselect must follow a select that set _back.
	/// </summary>
	protected override void OnSelect (bool isSelected)
	{						
		_edit = isSelected;
		if (isSelected)
		{			
			UIWidget surface = this.GetComponent<UIWidget>();
			_aTop = surface.topAnchor.absolute;
			_aBottom = surface.bottomAnchor.absolute;
			surface.topAnchor.absolute = 272;
			surface.bottomAnchor.absolute = 227;
			surface.UpdateAnchors();
			this.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);			
			// The backdrop is the first child that has a UISprite; it is searched for once and
			// then cached.
			if (_back == null){
				for (int i=0; i<this.transform.childCount; i++) {
					Transform t = this.transform.GetChild(i);
					UISprite s = t.GetComponent<UISprite>();
					if (s != null) {
						_back = s.gameObject;
						break;
					}
				}
			}
			_back.SetActive(true);
		}
		else
		{
			UIWidget surface = this.GetComponent<UIWidget>();
			surface.topAnchor.absolute = _aTop;
			surface.bottomAnchor.absolute = _aBottom;
			_back.SetActive (false);
			surface.UpdateAnchors();
			this.transform.localScale = Vector3.one;
		}
		base.OnSelect(isSelected);
	}

	public void OnInputCompleted()
	{
		// Restores the layout only if a backdrop was ever found, which means the field was
		// selected at least once.
		if(_back) {
			UIWidget surface = this.GetComponent<UIWidget>();
			surface.topAnchor.absolute = _aTop;
			surface.bottomAnchor.absolute = _aBottom;
			_back.SetActive (false);
			surface.UpdateAnchors();
			this.transform.localScale = Vector3.one;
			_edit = false;
		}
	}
	#endregion

}
