/*
 * Counts a goal when an object enters this trigger at or above _enterY and later leaves at or
 * below _exitY, then tells LobbyHandler. Init must run before any trigger event, because it
 * creates the list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BasketballRing : MonoBehaviour
{
    [SerializeField]
    private float _enterY;
    [SerializeField]
    private float _exitY;

    private List<Collider> _colliders;

    public void Init()
    {
        _colliders = new List<Collider>();
    }

    private void OnTriggerEnter(Collider col)
    {
        if (col.transform.position.y >= _enterY )
        {
            _colliders.Add(col);
        }
    }
    private void OnTriggerExit(Collider col)
    {   
        for (int c = 0; c < _colliders.Count; c++)
        {
            if (col.Equals(_colliders[c]))
            {
                if (col.transform.position.y <= _exitY)
                {
                    LobbyHandler.instance.OnBasketballGoal();
                }
                // The entry is dropped whether or not it scored, so an object must re-enter from
                // above to count again.
                _colliders.RemoveAt(c);
                break;
            }
        }
    }
        
}
