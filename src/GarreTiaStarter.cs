/*
 * Opens "GarreTiaWindow" in the "GarreTia" group, with no model setup.
 */
using UnityEngine;

public class GarreTiaStarter : IWindowStarter {
    public string GetGroup()
    {
        return "GarreTia";
    }

    public string GetName()
    {
        return "GarreTiaWindow";
    }
	
	public void SetupModels(ViewController viewController)
	{
	}
}
