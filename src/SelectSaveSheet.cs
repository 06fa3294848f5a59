/*
 * Resolves a server save game that the caller set through Save before opening the sheet. Next
 * loads that server save over the local one and saves it locally. Prev uploads the local save
 * under the server save's key instead, then saves locally and returns on success.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SelectSaveSheet : MenuSheet
{
	private IDictionary _save;
	/// <summary>
	/// Blocks a second upload while one is still waiting for its response.
	/// </summary>
	private bool _sending=false;

	public IDictionary Save {
		set {
			_save = value;
        }
    }
	
	public override void ActivateSheet ()
	{
		base.ActivateSheet ();	
		_manager.Notification.CancelActiveMessage(true);
	}
	
	public override void OnNextButton ()
	{
		if(_local.LoadServerSave(_save, _data, _api.Offset)) {
			_local.Save(_data);
			_manager.Notification.Add ("Server save game loaded!");
			base.OnNextButton ();
        }
        else
        {
			_manager.Notification.Add("Unable to load server save game!");
        }
	}

	public override void OnPrevButton ()
    {
		if(!_sending) {
			_sending = true;
			// The server's save key is adopted before the upload, and it is also used to compute
			// the "ss" serial sent with it.
			_local.ActiveProfile.SaveKey = _save["savekey"] as string;
			string save = _local.GetSaveForServer(_data);
			Dictionary<string,object> vars = new Dictionary<string,object>();
			vars.Add("save",save);
			vars.Add("ss",LocalPlayer.GetSaveSerial(save,_local.ActiveProfile.SaveKey,_api.Offset));
			vars.Add("id",_local.ActiveProfile.ID);
			_api.PostRequest("/ptsauth/putsave/", vars, OnSendSave);
		}
    }
	
	private void OnSendSave(APIResponse r)
	{
		_sending = false;
		if (r.IsResponseSuccess())
		{	
			_local.Save (_data);
			_manager.Notification.Add("连接服务!", true);
			// Goes back only after the server accepts the save; on errors the sheet stays open.
			base.OnPrevButton ();
		}
		else {
			// Two known error codes get their own messages; any other error text is shown as it
			// came.
			if(r.Error=="errSaveSerial") {
				_manager.Notification.Add("Unable to save, other player playing?",true);
			}
			else if(r.Error=="errNotAvailable") {
				_manager.Notification.Add("Server save game not available!",true);
			}
			else {
				_manager.Notification.Add(r.Error,true);
			}
		}		
	}	
}
