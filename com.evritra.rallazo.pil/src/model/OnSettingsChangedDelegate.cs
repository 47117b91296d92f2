/*
 * Callback signature that receives the name of the setting that changed.
 */
using System;

namespace com.evritra.rallazo.pil.model
{
    public delegate void OnSettingChangedDelegate(String settingname);
}
