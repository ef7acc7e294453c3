/*
 * Supplies per-model configuration templates for the connected device. The templates are read once
 * from a JSON document named "ConfigTemplates", and their values are written onto the device
 * object by reflection. When the connection reports a new initialized device, DeviceChanged
 * narrows the device type's model list by the user's permissions and then runs DeviceTypeChanged,
 * which rebuilds TemplateList for the current model. Setting Template raises PropertyChanged,
 * which the instance handles itself in TemplateChanged to copy a default section and then the
 * chosen template onto the device. The parsed JSON in _configData and the last model description
 * in _deviceModelName are shared by these handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using LanvaVo.Annotations;
using Microsoft.Maps.MapControl.WPF;
using Microsoft.Practices.ServiceLocation;
using LanvaVo;
using LanvaVo.Device;
using LanvaVo.Device.Parameters;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Events;


namespace LanvaVo.Services
{
    public class DeviceConfigTemplates : INotifyPropertyChanged
    {
        /// <summary>
        /// Parsed JSON root, keyed by model description for model entries and by section name for
        /// shared sections; stays null if loading fails.
        /// </summary>
        private dynamic _configData;
        
        private DeviceConnection _connection;
        /// <summary>
        /// Description of the model whose templates are listed; starts empty so the first model
        /// seen triggers a rebuild.
        /// </summary>
        private string _deviceModelName = string.Empty;
	    private string _template;
	    public string Template
	    {
		    get
		    {
			    return _template;
		    }
		    set
		    {
			    _template = value;
			    OnPropertyChanged("Template");
		    }
	    }
        
        private List<string> _templateList = new List<string>();
	    public List<string> TemplateList
	    {
		    get
		    {
			    return _templateList;
		    }
		    set
		    {
			    if (object.Equals((object)_templateList, (object)value))
			    {
				    return;
			    }
			    _templateList = value;
			    OnPropertyChanged("TemplateList");
		    }
	    }

        /// <summary>
        /// Without the Service or Vendor role the constructor returns before loading data or
        /// subscribing, so the instance then never reacts to device or template changes.
        /// </summary>
        public DeviceConfigTemplates()
        {
            if (!AccessControl.Current.ContainRole("Service") && !AccessControl.Current.ContainRole("Vendor"))
                return;

            LoadData(); 
            _connection = ServiceLocator.Current.GetInstance<DeviceConnection>();
            _connection.PropertyChanged += DeviceChanged;
            // Subscribes to its own event so that assigning Template applies that template.
            PropertyChanged += TemplateChanged;
        }

        private void LoadData()
        {
            try
            {
                _configData =
                    JsonConvert.DeserializeObject<dynamic>(RemoteFunctions.Current.LoadJsonFile("ConfigTemplates", true));
            }
            catch (Exception ex)
            {
                // A failed load is only logged; _configData stays null and model filtering then
                // keeps no models.
                Console.WriteLine(ex);
            }
        }

        private void DeviceChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e == null || e.PropertyName != "Device" || !_connection.Device.Initialized)
                return;

            if (_connection.Device.DeviceType is DeviceType dt)
            {
                // The filtered list is computed once per device type object and reused on later
                // device changes.
                if (dt.FilteredModelList == null)
                {
                    var modellist = new Dictionary<DeviceModel, string>();
                    if (_configData != null)
                    {
                        foreach (var m in dt.DeviceModelList)
                        {
                            // Each model's description selects its entry. A model is kept only if
                            // its "Settings:AccessFilter" array shares at least one exact string
                            // with the user's permissions, so a model with no entry or no filter
                            // is left out.
                            List<string> filter = _configData[m.Value]?["Settings:AccessFilter"]
                                ?.ToObject<List<string>>();
                            if (filter != null)
                            {
                                if (AccessControl.Current.Permissions.Any(p => filter.Any(f => f.Equals(p))))
                                {
                                    modellist.Add(m.Key, m.Value);
                                }
                            }
                        }
                    }

                    // A vendor with no permitted model still gets a single placeholder entry, so
                    // the list is not empty for that role.
                    if (AccessControl.Current.ContainRole("Vendor") && modellist.Count == 0)
                    {
                        modellist.Add(DeviceModel.NONE,"UNKNOWN");
                    }

                    dt.FilteredModelList = modellist;
                }

                Template = null;

                // Removing before adding keeps a single subscription when the same device type is
                // seen again.
                dt.PropertyChanged -= DeviceTypeChanged;
                dt.PropertyChanged += DeviceTypeChanged;

            }
            else
            {
                TemplateList = new List<string>();
                Template = null;
            }
            // Passing this as sender makes DeviceTypeChanged build the template list without
            // copying the "Settings:Device" section onto the device.
            DeviceTypeChanged(this,new PropertyChangedEventArgs("DeviceModel"));

        }

        private void DeviceTypeChanged(object sender, PropertyChangedEventArgs e)
        {
            // A null argument is treated like a DeviceModel change.
            if (e != null && !e.PropertyName.Equals("DeviceModel"))
                return;

            // Work is done only when the model description differs from the last one handled, so a
            // new device of the same model keeps the existing template list.
            if (!_deviceModelName.Equals(_connection.Device.DeviceType.DeviceModel.GetDescription()))
            {
                _deviceModelName = _connection.Device.DeviceType.DeviceModel.GetDescription();

                IDictionary<DeviceModel, string> devmodels = _connection.Device.DeviceType.DeviceModelList;
                var dt = _connection.Device.DeviceType as DeviceType;
                if (dt != null)
                    devmodels = dt.FilteredModelList;
             
                // The model is valid if it appears in the filtered list when the device type
                // provides one, otherwise in the full model list.
                bool valid = devmodels.ContainsKey(_connection.Device.DeviceType.DeviceModel);
                
                var config = _configData?[_deviceModelName];
              
                List<string> templates = new List<string>();

                // An allowed model removes "Service Blocked" and, if the vendor holds "Advanced
                // Parameters", adds "Service Boosted". A disallowed model adds the block and
                // removes the boost.
                if (AccessControl.Current.ContainRole("Vendor")) // defaults for service technicians
                {
                    if (valid)
                    {
                        AccessControl.Current.RemoveRole("Service Blocked");
                        if (AccessControl.Current.ContainVendorRole("Advanced Parameters"))
                        {
                            AccessControl.Current.AddRole("Service Boosted");
                        }
                    }
                    else
                    {
                        AccessControl.Current.AddRole("Service Blocked");
                        AccessControl.Current.RemoveRole("Service Boosted");
                    }
                    AccessControl.Current.PermissionsChanged();
                }

                if (config != null && valid)
                {
                    if (sender != this)
                    {
                        // The model's "Settings:Device" value names another top-level section, and
                        // that section's content is copied onto the device. This runs only for
                        // model changes signalled by the device type itself.
                        CopyProperties(_configData[_configData[_deviceModelName]["Settings:Device"].Value], _connection.Device);
                        // A null property name tells bindings that every property of the device
                        // may have changed.
                        _connection.Device.NotifyPropertyChanged(null);
                    }

                    // Each key of the model entry without the "Settings:" prefix is a template
                    // name. For example, keys "Settings:Device", "Eco" and "Sport" give the list
                    // Eco, Sport.
                    foreach (var t in _configData[_deviceModelName])
                    {
                        if (t.Name.StartsWith("Settings:"))
                            continue;
                        
                        templates.Add(t.Name);
           
                    }
                    
                }

                TemplateList = templates;
                // Template is cleared after a new list, so no template is applied until one is
                // chosen.
                Template = null;
            }
        }

        private void TemplateChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!_connection.Device.Initialized)
                return;
            
            if (e == null || !e.PropertyName.Equals("Template") || Template==null)
                return;

            if (_configData[_deviceModelName] != null)
            {
                // The default section name comes first from the template's own "Settings:Default",
                // then from the model's, and last falls back to an empty name. For example,
                // template "Eco" without its own default and a model default of "Base" copies
                // section "Base" and then "Eco".
                dynamic config = _configData[_deviceModelName][Template]["Settings:Default"]?.Value ??
                    _configData[_deviceModelName]["Settings:Default"]?.Value ??
                    "";

                CopyProperties(_configData[config], _connection.Device);
                // Applied second so that template values override those of the default section.
                CopyProperties(_configData[_deviceModelName][Template], _connection.Device);
                _connection.Device.NotifyPropertyChanged(null);
            }

        }

        /// <summary>
        /// Recursively writes JSON values onto same-named public properties of dst, looked up
        /// case-sensitively by reflection; keys without a matching property are ignored.
        /// </summary>
        private void CopyProperties(object src, object dst)
        {

            if (src == null)
                return;

            if ((src as JObject) != null)
            {
              
                // Enumerating a JObject yields KeyValuePair<string, JToken> items, which the
                // branch below handles.
                foreach (var r in (JObject)src)
                {
                    CopyProperties(r,dst);
                }
            }
            else if (src is KeyValuePair<string, JToken>)
            {
                
                var obj = (KeyValuePair<string, JToken>)src;

                var p = dst.GetType().GetProperty(obj.Key);
                if (p != null)
                { 
                    // Nested objects are written into the existing property value rather than
                    // replacing it, and a null value is skipped.
                    if (obj.Value is JObject)
                    {
                        var o = p.GetValue(dst);
                        if(o != null)
                            CopyProperties(obj.Value,o);
                    }
                    else if((obj.Value as JArray)!=null)
                    {
                        // The existing list is cleared and refilled with the raw array values, so
                        // the array replaces the list contents entirely.
                        IList o = (IList)p.GetValue(dst);
                        o.Clear();
                        foreach (var q in ((JArray)obj.Value))
                        {
                            o.Add(((JValue)q).Value);
                        }
                        p.SetValue(dst,o);
                    }
                    else
                    if ((obj.Value as JValue) != null && p.GetValue(dst) != null)
                    {
                        // Scalars are written only when the property currently holds a non-null
                        // value. Nullable types are unwrapped, so a JSON 5 becomes an int for an
                        // int? property, and an enum is built from its numeric value.
                        var t = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                        
                        object v = t.IsEnum ? Enum.ToObject(t, ((JValue)obj.Value).Value) : Convert.ChangeType(((JValue)obj.Value).Value, t, CultureInfo.InvariantCulture);
                        try
                        {
                            // A failed set, such as on a read-only property, is ignored, and the
                            // remaining keys are still copied.
                            p.SetValue(dst, v, null);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
