/*
 * Renders one car preview on its own layer into a render texture and applies paint to it.
 * SetItemVisible builds the car from its prefab and streams its body meshes; when hidden, it tears
 * the car down and unloads everything. SetPaint writes the paint material into renderer slots and
 * streams the paint texture. Loaded assets come back through OnMeshLoaded and OnPaintLoaded, and
 * the item light stays off until every requested mesh has arrived. Locked items show LockedObject
 * and skip both car creation and paint texture loading.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CarPaintManager : MonoBehaviour
{
	public GameObject LockedObject;
	public GameObject CarObject;
	public GameObject CarPrefab;
	public Light ItemLight;
	public Camera ItemCamera;
	public LCDHelper LCD;

	int _layer;
	SSAssetData _ad;
	PaintProperties _current;
    Texture2D _defaultPaint;
    VehicleProperties _vehicle;
	/// <summary>
	/// Maps each requested mesh asset handle to the vehicle mesh entry that asked for it, so the
	/// target object can be found when the mesh arrives.
	/// </summary>
	Dictionary<SSAssetData, StreamingMeshData> _mad = new Dictionary<SSAssetData, StreamingMeshData>();
    string _meshasset;
    string _meshobj;

	bool _locked = true;
	public void SetLocked(bool locked)
	{
		_locked = locked;
		if (CarObject) CarObject.SetActive(!locked);
		LockedObject.SetActive(locked);
	}

	public void Initialize(int layer, RenderTexture rtex, Texture2D defaultPaint)
	{
		_defaultPaint = defaultPaint;
		_layer = layer;
		ItemCamera.targetTexture = rtex;
		// Restricts the camera and light to this layer; layer 8, for example, gives a mask of 256.
		ItemCamera.cullingMask = 1 << layer;
		ItemLight.cullingMask = 1 << layer;
		ItemCamera.cullingMask = 1 << layer;
		// Moves this object and its children onto the layer so that ItemCamera renders them.
		NGUITools.SetLayer(gameObject, layer);
	}

	public void SetPaint(PaintProperties pp)
	{
		var last = _current;
		_current = pp;

		var vp = pp.Vehicle;
		foreach (var pd in pp.PaintData)
		{
			var obj = pd.RendererObject;
			// A RendererObject of the form "parent:child" searches for the child under the named
			// parent; without a colon, it searches under this transform.
			var colonidx = obj.IndexOf(':');
			Transform parent = transform;
			if (colonidx > 0)
			{
				parent = SSTools.FindChildTransform(obj.Substring(0, colonidx), transform, true);
				// A missing parent ends the whole method, so later entries, the sections and the
				// texture load are left undone.
				if (null == parent) return;
				obj = obj.Substring(colonidx + 1);
			}
			var t = SSTools.FindChildTransform(obj, parent, true);
			if (null != t)
			{
				Renderer r = t.GetComponent<Renderer>();
				var mats = r.sharedMaterials;
				mats[pd.MaterialSlot] = pp.Mat;
				// Only the first paint entry also takes the vehicle's indicator, brake and reverse
				// slots; a negative slot means there is none.
				if (pd == pp.PaintData[0])
				{
					if (vp.DirLeftSlot >= 0) mats[vp.DirLeftSlot] = pp.Mat;
					if (vp.DirRightSlot >= 0) mats[vp.DirRightSlot] = pp.Mat;
					if (vp.BrakePaintSlot >= 0) mats[vp.BrakePaintSlot] = pp.Mat;
					if (vp.ReversePaintSlot >= 0) mats[vp.ReversePaintSlot] = pp.Mat;
				}
				r.sharedMaterials = mats;
				// Until the streamed texture arrives, the material keeps the previous paint's base
				// texture, or the default paint when there was no previous one.
				if (null != last) pp.Mat.SetTexture("_BaseTex", last.Mat.GetTexture("_BaseTex"));
				else    pp.Mat.SetTexture("_BaseTex", _defaultPaint);
			}
		}

		// Sections repaint extra light slots on the renderer named by the paint entry at their
		// PaintDataIdx.
		if (null != vp.Sections && vp.Sections.Length > 0)
		{
			foreach (var xs in vp.Sections)
			{
				var pd = pp.PaintData[xs.PaintDataIdx];
				var obj = pd.RendererObject;
				var colonidx = obj.IndexOf(':');
				Transform parent = transform;
				if (colonidx > 0)
				{
					parent = SSTools.FindChildTransform(obj.Substring(0, colonidx), transform, true);
					if (null == parent) return;
					obj = obj.Substring(colonidx + 1);
				}
				var t = SSTools.FindChildTransform(obj, parent, true);
				if (null != t)
				{
					Renderer r = t.GetComponent<Renderer>();
					var mats = r.sharedMaterials;
					if (xs.BrakePaintSlot >= 0) mats[xs.BrakePaintSlot] = pp.Mat;
					if (xs.DirLeftSlot >= 0) mats[xs.DirLeftSlot] = pp.Mat;
					if (xs.DirRightSlot >= 0) mats[xs.DirRightSlot] = pp.Mat;
					if (xs.ReversePaintSlot >= 0) mats[xs.ReversePaintSlot] = pp.Mat;
					r.sharedMaterials = mats;
				}
			}
		}

		if (!string.IsNullOrEmpty(pp.Asset) && !_locked)
		{
			// The previous paint texture is released before the new one is requested.
			if (_ad != null) SSBundleManager.Instance.Unload(_ad);
			_ad = SSBundleManager.Instance.GetAsset<Texture2D>(pp.Asset, new SSTools.CallbackArg(OnPaintLoaded));
		}
    }

	void OnPaintLoaded(object args)
	{
		SSAssetData ad = args as SSAssetData;
		// The texture goes to whichever paint is current when the load finishes, not necessarily
		// the paint that requested it.
		if (null != _current) _current.Mat.SetTexture("_BaseTex", ad.AsTexture2D);
	}

	void OnMeshLoaded(object args)
	{
		SSAssetData ad = args as SSAssetData;
		if (CarObject != null && _mad.ContainsKey(ad))
		{
			StreamingMeshData meshdata = _mad[ad];
			// Targets the entry's BodyMeshObject, or a child named after the asset when that field
			// is empty.
			Transform t = SSTools.FindChildTransform(string.IsNullOrEmpty(meshdata.BodyMeshObject) ? ad.name : meshdata.BodyMeshObject, CarObject.transform, true);
			if (t)
			{
				MeshFilter mf = t.GetComponent<MeshFilter>();
				mf.sharedMesh = ad.AsMesh;
			}
		}
		ItemLight.enabled = IsMeshesLoaded();
	}

	bool IsMeshesLoaded()
	{
		foreach (var ad in _mad.Keys)
		{
			// A null asset means its load has not completed yet.
			if (ad.asset == null) return false;
		}
		return true;
	}

    public GameObject RenderParent
    {
        get
        {
            return gameObject;
        }
    }

    public void SetItemVisible(VehicleProperties vp, bool visible)
	{
		_vehicle = vp;
		if (visible)
		{
			// The car is built only when none exists and the item is unlocked; later calls while
			// visible leave it as it is.
			if (!CarObject && !_locked)
			{
				CarObject = Instantiate<GameObject>(CarPrefab, Vector3.zero, Quaternion.identity);
				CarObject.transform.parent = transform;
				CarObject.transform.localPosition = Vector3.zero;
				// Rotated 135 degrees about Y relative to this object.
				CarObject.transform.localRotation = Quaternion.Euler(0f, 135f, 0f);
				NGUITools.SetLayer(CarObject, _layer);
                LCD = CarObject.GetComponentInChildren<LCDHelper>(true);

				if (vp.MeshAssets != null && vp.MeshAssets.Length > 0)
				{
					ItemLight.enabled = false;
					// Meshes from a previous vehicle are released before the new set is requested.
					foreach (var ass in _mad.Keys)
					{
						SSBundleManager.Instance.Unload(ass);
					}
					_mad.Clear();
					for (int mi = 0; mi < vp.MeshAssets.Length; mi++)
					{
						var meshdata = vp.MeshAssets[mi];
						var ass = SSBundleManager.Instance.GetAsset<Mesh>(meshdata.BodyAsset, new SSTools.CallbackArg(OnMeshLoaded));
						_mad.Add(ass, meshdata);
					}
				}
				else    ItemLight.enabled = true;
			}
		}
        else
        {
			if (CarObject)
			{
				DestroyImmediate(CarObject);
				CarObject = null;
			}
            SSBundleManager.Instance.Unload(_ad);
            _ad = null;
            if (null != _current)
            {
                // Puts the shared material back on the default texture before the current paint is
                // forgotten.
                _current.Mat.SetTexture("_BaseTex", _defaultPaint);
                _current = null;
            }
			foreach (var ass in _mad.Keys)
			{
				SSBundleManager.Instance.Unload(ass);
			}
			_mad.Clear();
		}
		gameObject.SetActive(visible);
	}

	bool ParseVehicleAsset(string asset, out string bundle, out string obj)
	{
		bundle = null;
		obj = null;
        if (string.IsNullOrEmpty(asset)) return false;
		var idx = asset.IndexOf('|');
		// Splits "bundle|object" at the first bar: "cars|coupe" gives bundle "cars" and object
		// "coupe". Input without a bar returns false with both outputs null.
		if (idx >= 0)
		{
			bundle = asset.Substring(0, idx);
			obj = asset.Substring(idx + 1);
			return true;
		}
        return false;
	}
}
