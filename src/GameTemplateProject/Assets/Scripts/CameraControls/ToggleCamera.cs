using UnityEngine;
using UnityEngine.UI;

public class ToggleCamera : MonoBehaviour {

	public GameObject allPanels;									//The panels that will being toggled
    public RectTransform renderView;								//UI object containing render texture as an image render mode = render texture	
    public RenderTexture renderTexShort;							//256 x 256 render tex
    public RenderTexture renderTexTall;								//512 x 512 render tex

	public bool panelVisible = true;								//Flag to toggle if the panels are visible

	//Toggles every panel of the UI
	public void ToggleView()
	{
        
        //If panels are being shown, hide them
		if(panelVisible){
			panelVisible = false;
			allPanels.SetActive(false);
		}
        //If panels are hidden, show them
        else{
			panelVisible = true;
			allPanels.SetActive(true);
		}
	}
}
