/*
 * Drives a UI fill bar: SetValue clamps the fill to 0..1, so 1.4 becomes 1, and SetSprite puts one
 * sprite on both the backdrop and the fill.
 */
using UnityEngine;
using UnityEngine.UI;

public class FlappyProgressBarController : MonoBehaviour 
{
    public Image BackDrop;
    public Image FillSPrite;
    
	public void SetValue(float Amount)
	{
		if(!FillSPrite)
			return;
		
		if(Amount < 0)
			Amount = 0;
			
		if(Amount > 1)
			Amount = 1;
		
		FillSPrite.fillAmount = Amount;
	}
	
	public void SetSprite(Sprite Sprite)
	{
		if(!FillSPrite || !BackDrop)
			return;
			
		BackDrop.sprite = Sprite;
		FillSPrite.sprite = Sprite;
	}
}
