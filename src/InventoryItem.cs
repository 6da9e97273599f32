/*
 * A pickable physics object. Use hands it to LobbyHandler.TakeItem, which parks it far away as a
 * frozen kinematic body while a held copy is shown; a throw makes it dynamic again and launches it
 * with an impulse.
 */
using UnityEngine;

public class InventoryItem : Item
{
	public HeldItemType Type;

	[SerializeField] private bool _isThrowable;
	[SerializeField] private LayerMask _mask;

	private Collider _collider;
	private GameObject _gameObject;
	private Rigidbody _rigidbody;
	private Transform _transform;

	private void Start()
	{
		Init();
	}

	/// <summary>
	/// References are cached in Start, so calling Enable, Disable or OnThrow before Start would
	/// fail.
	/// </summary>
	private void Init()
	{
		_gameObject = gameObject;

		_rigidbody = GetComponent<Rigidbody>();
		_transform = transform;

		_collider = GetComponent<Collider>();
	}

	public void Enable()
	{
		_rigidbody.isKinematic = false;
	}

	public void Disable()
	{
        _transform.position = new Vector3(50000.0f, 0.0f, 0.0f);
        _rigidbody.isKinematic = true;
        _rigidbody.velocity = Vector3.zero;
    }

	public override void Use()
	{
		LobbyHandler.instance.TakeItem(this);
	}

	public override Vector3 GetHintPosition()
	{
		return _transform.position;
	}

	/// <summary>
	/// Enable must run first, because an impulse on a kinematic body has no effect.
	/// </summary>
	public void OnThrow(Vector3 pos, Vector3 force)
	{
		_transform.position = pos;

		_rigidbody.AddForce(force, ForceMode.Impulse);
	}
}
