/*
 * View model for the settings window. It copies the three stored settings into bindable properties
 * when it is constructed, and every setter raises OnPropertyChanged from base_vm. Save writes the
 * values back and persists them, and Message holds validation text for the window.
 */
using UI_Functions;

namespace CP_Load
{
	public class settings_vm : base_vm
	{
	    double liveLoad;
	    double supportWeight;
	    double safetyFactor;
	    string message;


	    public settings_vm()
	    {
	        LiveLoad = Properties.Settings.Default.LiveLoad;
	        SupportWeight = Properties.Settings.Default.SupportWeight;
	        SafetyFactor = Properties.Settings.Default.SafetyFactor;
	    }

	    public double LiveLoad
	    {
	        get { return liveLoad; }
	        set
	        {
	            liveLoad = value;
	            OnPropertyChanged("LiveLoad");
	        }
	    }
	    public double SupportWeight
	    {
	        get { return supportWeight; }
	        set
	        {
	            supportWeight = value;
	            OnPropertyChanged("SupportWeight");
	        }
	    }
	     public double SafetyFactor
	    {
	        get { return safetyFactor; }
	        set
	        {
	            safetyFactor = value;
	            OnPropertyChanged("SafetyFactor");
	        }
	    }
	    public string Message
	    {
	        get { return message; }
	        set
	        {
	            message = value;
	            OnPropertyChanged("Message");
	        }
	    }
	    /// <summary>
	    /// Does no validation of its own. The window checks SafetyFactor before calling it, and
	    /// HelperFunctions clamps values again when reading them.
	    /// </summary>
	    public void Save()
	    {
	        Properties.Settings.Default.LiveLoad = liveLoad;
	        Properties.Settings.Default.SupportWeight = supportWeight;
	        Properties.Settings.Default.SafetyFactor = safetyFactor;
	        Properties.Settings.Default.Save();
	    }
	}
}
