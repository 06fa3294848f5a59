using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A queued photo load: the texture widget to fill, its loading indicator and the index into the
/// file list.
/// </summary>
public class PhotoData
{
	public GameObject loading;
	public UITexture ui_tex;
	public int imageidx;
}

/// <summary>
/// Browses saved JPEG photos in a wrapping, centering scroll list. Initialize collects and sorts
/// matching file names. OnInitializeItem labels each recycled item and queues its image. Update
/// then loads one queued image at a time, paced by _loadTime. A _loadTime of 0 pauses loading;
/// centering, deleting and each load set it a short time ahead to resume.
/// </summary>
public class PhotosSheet : MenuSheet
{
    public UIGrid Grid;
    public SSWrapContent Wrap;
    public UICenterOnChild CoC;
    public GameObject ItemPrefab;

    protected List<string> _files = new List<string>();
    protected Queue<PhotoData> _loadQueue = new Queue<PhotoData>();
    protected float _loadTime = 0f;
	
	protected override void Update ()
	{
		base.Update ();
		// Loads at most one image per frame, and only once _loadTime is set and has passed.
		if (_loadTime > 0f && _loadTime < Time.time && _loadQueue.Count>0)
		{			
			PhotoData data = _loadQueue.Dequeue ();
			byte[] bytes = UnifiedIO.File.ReadBytes (_files [data.imageidx]);
			Texture2D t2d;
			// An existing texture is reused; otherwise a new one is made, and LoadImage replaces
			// its contents and size with the decoded image.
			if (data.ui_tex.mainTexture != null)
				t2d = data.ui_tex.mainTexture as Texture2D;
			else
				t2d = new Texture2D (1024, 768);
			t2d.LoadImage (bytes);
			data.ui_tex.mainTexture = t2d;
			data.loading.SetActive (false);
			_loadTime = Time.time + 0.05f;
		}
	}

    public override void DeactivateSheet()
    {
        base.DeactivateSheet();
		// Destroys the loaded textures of all grid items when the sheet closes.
		foreach (Transform t in Grid.GetChildList()) {
			UITexture tex = t.GetComponent<UITexture>();
			if(tex!=null && tex.mainTexture!=null) {
				DestroyImmediate(tex.mainTexture);
			}
		}
    }

    public override void ActivateSheet()
    {
        base.ActivateSheet();
    }

    public override void OnFadeInCompleted()
    {
        base.OnFadeInCompleted();
        if (_files.Count == 0)
            _manager.Notification.Add("没有照片", true);
    }
	
	public override void Initialize (MenuSheetManager mgr, APIManager api, LocalPlayer local,GameDataProperties gd)
	{
		base.Initialize (mgr, api, local,gd);
		try {
			// Find PTS_ images
			string[] files = UnifiedIO.Directory.EnumerateFiles(string.Empty);
			foreach (string f in files) {
				// Keeps names containing "PTS" that also contain ".jpg" past the first character.
				if(f.IndexOf("PTS")>=0 && f.IndexOf(".jpg")>0) {
					_files.Add(f);
				}
			}
			// Sorts by the number after the last underscore, newest first. For "..._00012.jpg",
			// sep is the index of that underscore, and the length excludes ".jpg", leaving "00012"
			// = 12.
			_files.Sort(delegate(string s1, string s2) {
                // Filename Format: PTS_Src_Date_21P1_0XXXX.jpg
                int sep = s1.LastIndexOf("_");
                int s1i = int.Parse(s1.Substring(sep+1,s1.Length-sep-5));
                sep = s2.LastIndexOf("_");
                int s2i = int.Parse(s2.Substring(sep+1,s2.Length-sep-5));
                return s2i-s1i;
            });
		}
		catch(System.Exception) { }
        CoC.onFinished += new SpringPanel.OnFinished(OnCenterOnObject);
        Wrap.onInitializeItem += new UIWrapContent.OnInitializeItem(OnInitializeItem);
	}

	private void OnCenterOnObject ()
	{
		_loadTime = Time.time + 0.25f;
	}

	/// <summary>
	/// Maps the wrap list's unbounded index onto the file list, including negative indices. Example
	/// with 5 files: realIndex -1 gives -1 % 5 = -1, then 5 + -1 = 4.
	/// </summary>
	private int RealIndexToImageIndex (int realIndex)
	{
		int imageIdx = realIndex % _files.Count;
		if (imageIdx < 0)
			imageIdx = _files.Count + realIndex % _files.Count;
		return imageIdx;
	}

	private void OnInitializeItem (GameObject go, int wrapIndex, int realIndex)
	{
        WidgetHelper widgets = go.GetComponent<WidgetHelper>();
		GameObject loading = (widgets.Objects [0]);
		UITexture texture = go.GetComponent<UITexture> ();
		// With no files, the item shows nothing and no load is queued.
		if (_files.Count == 0) {
			loading.SetActive (false);
			widgets.Objects[1].SetActive(false);
			texture.mainTexture = null;
			return;
		}
		widgets.Objects[1].SetActive(true);
		int imageIdx = RealIndexToImageIndex (realIndex);
		UILabel count = widgets.Widgets[0] as UILabel;
		count.text = (imageIdx+1).ToString() + " / " + _files.Count.ToString();
		// The Tag stores the image index so OnDeletePhoto knows which file this item shows.
		go.GetComponent<Tag>().IntValue = imageIdx;
			
		PhotoData data = new PhotoData ();
		data.ui_tex = texture;
		if (data.ui_tex.mainTexture != null) {
			// The previous image is destroyed before the item is reused, so each recycled item
			// holds at most one texture.
			DestroyImmediate(data.ui_tex.mainTexture);
		}
		data.ui_tex.mainTexture = null;
		data.imageidx = imageIdx;
		data.loading = loading;		
		data.loading.SetActive (true);
		_loadQueue.Enqueue (data);
        // Loading pauses while items are being reinitialized; OnCenterOnObject restarts it 0.25 s
        // after centering ends.
        _loadTime = 0f;
	}

	public void OnDeletePhoto()
	{
        Tag tag = NGUITools.FindInParents<Tag>(UIButton.current.transform);
        UnifiedIO.File.Delete(_files[tag.IntValue]);
        // Removing the entry shifts later indices down, so RedrawAll is needed to refresh every
        // item's Tag and label.
        _files.RemoveAt(tag.IntValue);
        Wrap.RedrawAll();
        // Set last, after the redraw, so loading resumes 0.1 s later.
        _loadTime = Time.time + 0.1f;
	}
}
