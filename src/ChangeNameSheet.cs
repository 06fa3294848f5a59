/*
 * Lets the player rename the active profile and optionally set a password, sending both to the
 * server's profile save endpoint. The reply decides which identity fields are copied into the
 * local profile and whether it counts as saved. After a successful save, the local game is
 * replaced by a server save if one comes back; otherwise, when a save key arrives, the local save
 * is uploaded. _pwdvalue carries the entered password from the button press to the callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ChangeNameSheet : MenuSheet
{
    public UIInput ProfileName;
    public UIInput Password;
    public UIButton SaveBtn;

    private string _pwdvalue;

    public SelectSaveSheet SelectSave;

    public override void ActivateSheet()
    {
        base.ActivateSheet();
        ProfileName.value = _local.ActiveProfile.Name;
        ProfileName.defaultText = _local.ActiveProfile.Name;
    }

    /// <summary>
    /// Rejects names under 3 characters. It only sends a request when the name changed, a password
    /// was typed, or the profile is not yet marked saved. A password goes into _pwdvalue only if
    /// none is pending, and the callback clears it.
    /// </summary>
    public void OnSaveButton()
    {
        string profilename = ProfileName.value;

        if (profilename.Length < 3)
        {
            _manager.Notification.Add("Profile name must be at least 3 characters!", true);
            return;
        }

        if (profilename != _local.ActiveProfile.Name ||
            !string.IsNullOrEmpty(Password.value) ||
            !_local.ActiveProfile.Saved)
        {
            _local.ActiveProfile.Saved = false;
            _local.ActiveProfile.Name = profilename;
            if (string.IsNullOrEmpty(_pwdvalue))
            {
                _pwdvalue = Password.value;
            }

            SaveProfile(_local.ActiveProfile);
        }
    }

    /// <summary>
    /// The device identifier is sent only together with a password. The save button stays disabled
    /// until SaveProfileCallback runs.
    /// </summary>
    private void SaveProfile(Profile pro)
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("uniqueid", pro.UniqueId);
        parameters.Add("description", SSTools.GetDeviceDescription());
        // The name and a password go with every save; the id only once the server has given one.
        parameters.Add("name", pro.Name);
        if (!string.IsNullOrEmpty(_pwdvalue))
        {
            parameters.Add("password", _pwdvalue);
            parameters.Add("device", SystemInfo.deviceUniqueIdentifier);
        }
        if (pro.ID != 0)
        {
            parameters.Add("id", pro.ID);
        }

        SaveBtn.isEnabled = false;
        _api.SendRequest("/ptsauth/save/", parameters, SaveProfileCallback, null);

    }

    /// <summary>
    /// Re-enables the button and clears the password field whatever the outcome. On success the
    /// server's id, name, uniqueid and token replace the local values. A name-taken error adopts
    /// the returned profile as saved. No-access and no-device-slot errors adopt it as unsaved, so
    /// the next button press sends again even if the name is unchanged.
    /// </summary>
    private void SaveProfileCallback(APIResponse r)
    {
        SaveBtn.isEnabled = true;
        Password.value = string.Empty;
        if (r.IsResponseSuccess())
        {
            _local.ActiveProfile.Saved = true;
            _local.ActiveProfile.ID = SSTools.GetDictInt("id", r.Dict);
            _local.ActiveProfile.Name = r.Dict["name"] as string;
            _local.ActiveProfile.UniqueId = r.Dict["uniqueid"] as string;
            _local.ActiveProfile.Token = r.Dict["token"] as string;
            ProfileName.value = _local.ActiveProfile.Name;

            // A non-empty server save takes priority over uploading. Only when none is present
            // does a returned savekey cause the local save to be sent, signed with a serial built
            // from the save text, that key and _api.Offset.
            if(r.Dict.Contains("save") && !string.IsNullOrEmpty(r.Dict["save"] as string))
            {
                if (_local.LoadServerSave(r.Dict, _data, _api.Offset))
                {
                    _local.Save(_data);
                    _manager.Notification.Add("Server save game loaded!", false);
                }
                else
                {
                    _manager.Notification.Add("Unable to load server save game!", false);
                }
            }
            else if (r.Dict.Contains("savekey"))
            {
                _local.ActiveProfile.SaveKey = r.Dict["savekey"] as string;
                string save = _local.GetSaveForServer(_data);
                Dictionary<string, object> d = new Dictionary<string, object>();
                d.Add("save", save);
                d.Add("ss", LocalPlayer.GetSaveSerial(save, _local.ActiveProfile.SaveKey, _api.Offset));
                d.Add("id", _local.ActiveProfile.ID);

                _api.SendRequest("/ptsauth/putsave/", d, OnSendSave, null);
            }

            _manager.Notification.Add("Success!", false);
            if (r.Dict.Contains("info"))
            {
                _manager.Notification.Add(r.Dict["info"] as string, true);
            }
            _local.Save(_data);

            // Checked before _pwdvalue is cleared, so the password achievement counts only when
            // this request carried a password.
            if (!string.IsNullOrEmpty(_pwdvalue))
            {
                AchievementManager.Instance.SetProgress("password", true);
            }
            _pwdvalue = null;
        }
        else
        {
            _pwdvalue = null;
            if (r.Error == "errNameNotAvailable")
            {
                _manager.Notification.Add("Sorry '" + _local.ActiveProfile.Name + "' is taken!", false);
                _local.ActiveProfile.ID = SSTools.GetDictInt("id", r.Dict);
                _local.ActiveProfile.Name = r.Dict["name"] as string;
                _local.ActiveProfile.UniqueId = r.Dict["uniqueid"] as string;
                _local.ActiveProfile.Token = r.Dict["token"] as string;
                _local.ActiveProfile.Saved = true;
                ProfileName.value = _local.ActiveProfile.Name;
                _local.Save(_data);
            }
            else if (r.Error == "errNoAccess")
            {
                _manager.Notification.Add("Profile not available!", true);
                _local.ActiveProfile.ID = SSTools.GetDictInt("id", r.Dict);
                _local.ActiveProfile.Name = r.Dict["name"] as string;
                _local.ActiveProfile.UniqueId = r.Dict["uniqueid"] as string;
                _local.ActiveProfile.Token = r.Dict["token"] as string;
                _local.ActiveProfile.Saved = false;
                ProfileName.value = _local.ActiveProfile.Name;
                _local.Save(_data);
            }
            else if (r.Error == "errNoDeviceSlots")
            {
                _manager.Notification.Add("No free devices for that profile!", true);
                _local.ActiveProfile.ID = SSTools.GetDictInt("id", r.Dict);
                _local.ActiveProfile.Name = r.Dict["name"] as string;
                _local.ActiveProfile.UniqueId = r.Dict["uniqueid"] as string;
                _local.ActiveProfile.Token = r.Dict["token"] as string;
                _local.ActiveProfile.Saved = false;
                ProfileName.value = _local.ActiveProfile.Name;
                _local.Save(_data);
            }
            else
            {
                _manager.Notification.Add(r.Error, true);
            }
        }
    }

    /// <summary>
    /// Reports the result of the save upload. errSaveSerial and errNotAvailable get fixed messages,
    /// and any other error text is shown as received.
    /// </summary>
    private void OnSendSave(APIResponse r)
    {
        if (r.IsResponseSuccess())
        {
            _manager.Notification.Add("连接服务!", true);
        }
        else
        {
            if (r.Error == "errSaveSerial")
                _manager.Notification.Add("无法保存，其他玩家正在玩?", true);
            else if (r.Error == "errNotAvailable")
                _manager.Notification.Add("服务器保存游戏不可用!", true);
            else
                _manager.Notification.Add(r.Error, true);
        }
    }
}
