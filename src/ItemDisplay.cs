/*
 * Shows an item in a UI slot by name: a sprite from Resources/Images if one exists, otherwise the
 * empty-item sprite plus a prefab from Resources/Meshs spawned as a child.
 */
using UnityEngine;
using UnityEngine.UI;
using Mirror;

public class ItemDisplay : MonoBehaviour
{
    [SerializeField]
    private Image itemImage;
    private string name = string.Empty;
	
	private GameObject heldMesh;
    public string Name
    {
        get{ return name; }

        set 
        {
            name = value; 

            // Destroying the previous mesh on every change keeps at most one held mesh, even when
            // the new name has a sprite.
            if(heldMesh != null){
                        	Destroy(heldMesh);
                        }
            if(Resources.Load<Sprite>("Images/" + name) != null){
                            itemImage.sprite = Resources.Load<Sprite>("Images/" + name);
                            
                        
                        }
                        else{
                        	itemImage.sprite = Resources.Load<Sprite>("Images/item-empty");
                            heldMesh = Instantiate(Resources.Load<GameObject>("Meshs/" + name),gameObject.transform);
                        	
                        }
                        
        }
    }
}
