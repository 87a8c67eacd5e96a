/*
 * Base for components that copy look settings from a shared FlexibleUIData asset, reapplying them
 * every frame inside the editor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FlexibleUI : MonoBehaviour {

    public FlexibleUIData flexibleUIData;

    protected virtual void OnSkinUI(){
		
		
	}

    public void Initialize()
    {
        OnSkinUI();
    }

    public virtual void Update()
    {
        if (Application.isEditor)
        {
            OnSkinUI();
        }
    }
}
