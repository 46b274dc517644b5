using UnityEngine;

/// <summary>
/// This is an extension of MonoBehaviour that caches all the default components to have faster access.
/// </summary>
public class EvreNix : MonoBehaviour
{
	/// <summary>
	/// This is true only after a lookup or an assignment produced a live component. Subclasses may
	/// reset it to force a fresh lookup.
	/// </summary>
	[HideInInspector] protected bool _hasTransform;
	[HideInInspector] Transform _transform;
	/// <summary>
	/// Returns a cached transform.
	/// </summary>
	/// <value>The transform.</value>
	public virtual Transform transform
	{
		get
		{
			// The flag is tested instead of the field so that a found component is returned
			// without another lookup. After a component is found, it is not checked again here.
			if (!_hasTransform)
			{
				_transform = GetComponent<Transform>();
				// Unity's bool conversion of a component is true only while it is assigned and not
				// destroyed. A missing component therefore leaves the flag false, so GetComponent
				// runs again on every read until one is found. The other getters follow the same
				// rule.
				_hasTransform = _transform;
			}

			return _transform;
		}
		
		set
		{
			_transform = value;
			// Assigning null, or an already destroyed component, clears the flag, so the next read
			// looks the component up again. The other setters follow the same rule.
			_hasTransform = _transform;
		}
	}

	[HideInInspector] protected bool _hasRectTransform;
	[HideInInspector] RectTransform _rectTransform;
	/// <summary>
	/// Returns a cached rectTransform.
	/// </summary>
	/// <value>The rect transform.</value>
	public virtual RectTransform rectTransform
	{
		get
		{
			if (!_hasRectTransform)
			{
				_rectTransform = GetComponent<RectTransform>();
				_hasRectTransform = _rectTransform;
			}

			return _rectTransform;
		}
		
		set
		{
			_rectTransform = value;
			_hasRectTransform = _rectTransform;
		}
	}

	[HideInInspector] protected bool _hasCanvas;
	[HideInInspector] Canvas _canvas;
	/// <summary>
	/// Returns a cached canvas.
	/// </summary>
	/// <value>The canvas.</value>
	public virtual Canvas canvas
	{
		get
		{
			if (!_hasCanvas)
			{
				_canvas = GetComponent<Canvas>();
				_hasCanvas = _canvas;
			}

			return _canvas;
		}
		
		set
		{
			_canvas = value;
			_hasCanvas = _canvas;
		}
	}

	[HideInInspector] protected bool _hasRenderer;
	[HideInInspector] Renderer _renderer;
	/// <summary>
	/// Returns a cached renderer.
	/// </summary>
	/// <value>The renderer.</value>
	public virtual new Renderer renderer
	{
		get
		{
			if (!_hasRenderer)
			{
				_renderer = GetComponent<Renderer>();
				_hasRenderer = _renderer;
			}

			return _renderer;
		}
		
		set
		{
			_renderer = value;
			_hasRenderer = _renderer;
		}
	}

	[HideInInspector] protected bool _hasMeshFilter;
	[HideInInspector] MeshFilter _meshFilter;
	/// <summary>
	/// Returns a cached meshFilter.
	/// </summary>
	/// <value>The meshFilter.</value>
	public virtual MeshFilter meshFilter
	{
		get
		{
			if (!_hasMeshFilter)
			{
				_meshFilter = GetComponent<MeshFilter>();
				_hasMeshFilter = _meshFilter;
			}

			return _meshFilter;
		}
		
		set
		{
			_meshFilter = value;
			_hasMeshFilter = _meshFilter;
		}
	}

	[HideInInspector] protected bool _hasCamera;
	[HideInInspector] Camera _camera;
	/// <summary>
	/// Returns a cached camera.
	/// </summary>
	/// <value>The camera.</value>
	public virtual new Camera camera
	{
		get
		{
			if (!_hasCamera)
			{
				_camera = GetComponent<Camera>();
				_hasCamera = _camera;
			}

			return _camera;
		}
		
		set
		{
			_camera = value;
			_hasCamera = _camera;
		}
	}

	[HideInInspector] protected bool _hasCollider;
	[HideInInspector] Collider _collider;
	/// <summary>
	/// Returns a cached collider.
	/// </summary>
	/// <value>The collider.</value>
	public virtual new Collider collider
	{
		get
		{
			if (!_hasCollider)
			{
				_collider = GetComponent<Collider>();
				_hasCollider = _collider;
			}

			return _collider;
		}
		
		set
		{
			_collider = value;
			_hasCollider = _collider;
		}
	}

	[HideInInspector] protected bool _hasSphereCollider;
	[HideInInspector] SphereCollider _sphereCollider;
	/// <summary>
	/// Returns a cached sphereCollider.
	/// </summary>
	/// <value>The sphereCollider.</value>
	public virtual SphereCollider sphereCollider
	{
		get
		{
			if (!_hasSphereCollider)
			{
				_sphereCollider = GetComponent<SphereCollider>();
				_hasSphereCollider = _sphereCollider;
			}

			return _sphereCollider;
		}
		
		set
		{
			_sphereCollider = value;
			_hasSphereCollider = _sphereCollider;
		}
	}

	[HideInInspector] protected bool _hasCapsuleCollider;
	[HideInInspector] CapsuleCollider _capsuleCollider;
	/// <summary>
	/// Returns a cached capsuleCollider.
	/// </summary>
	/// <value>The capsuleCollider.</value>
	public virtual CapsuleCollider capsuleCollider
	{
		get
		{
			if (!_hasCapsuleCollider)
			{
				_capsuleCollider = GetComponent<CapsuleCollider>();
				_hasCapsuleCollider = _capsuleCollider;
			}

			return _capsuleCollider;
		}
		
		set
		{
			_capsuleCollider = value;
			_hasCapsuleCollider = _capsuleCollider;
		}
	}

	[HideInInspector] protected bool _hasBoxCollider;
	[HideInInspector] BoxCollider _boxCollider;
	/// <summary>
	/// Returns a cached boxCollider.
	/// </summary>
	/// <value>The boxCollider.</value>
	public virtual BoxCollider boxCollider
	{
		get
		{
			if (!_hasBoxCollider)
			{
				_boxCollider = GetComponent<BoxCollider>();
				_hasBoxCollider = _boxCollider;
			}

			return _boxCollider;
		}
		
		set
		{
			_boxCollider = value;
			_hasBoxCollider = _boxCollider;
		}
	}

	[HideInInspector] protected bool _hasCollider2D;
	[HideInInspector] Collider2D _collider2D;
	/// <summary>
	/// Returns a cached collider2D.
	/// </summary>
	/// <value>The collider2D.</value>
	public virtual new Collider2D collider2D
	{
		get
		{
			if (!_hasCollider2D)
			{
				_collider2D = GetComponent<Collider2D>();
				_hasCollider2D = _collider2D;
			}

			return _collider2D;
		}
		
		set
		{
			_collider2D = value;
			_hasCollider2D = _collider2D;
		}
	}

	[HideInInspector] protected bool _hasRigidbody;
	[HideInInspector] Rigidbody _rigidbody;
	/// <summary>
	/// Returns a cached rigidbody.
	/// </summary>
	/// <value>The rigidbody.</value>
	public virtual new Rigidbody rigidbody
	{
		get
		{
			if (!_hasRigidbody)
			{
				_rigidbody = GetComponent<Rigidbody>();
				_hasRigidbody = _rigidbody;
			}

			return _rigidbody;
		}
		
		set
		{
			_rigidbody = value;
			_hasRigidbody = _rigidbody;
		}
	}

	[HideInInspector] protected bool _hasRigidbody2D;
	[HideInInspector] Rigidbody2D _rigidbody2D;
	/// <summary>
	/// Returns a cached rigidbody2D.
	/// </summary>
	/// <value>The rigidbody2D.</value>
	public virtual new Rigidbody2D rigidbody2D
	{
		get
		{
			if (!_hasRigidbody2D)
			{
				_rigidbody2D = GetComponent<Rigidbody2D>();
				_hasRigidbody2D = _rigidbody2D;
			}

			return _rigidbody2D;
		}
		
		set
		{
			_rigidbody2D = value;
			_hasRigidbody2D = _rigidbody2D;
		}
	}

	[HideInInspector] protected bool _hasAnimator;
	[HideInInspector] Animator _animator;
	/// <summary>
	/// Returns a cached animator.
	/// </summary>
	/// <value>The animator.</value>
	public virtual Animator animator
	{
		get
		{
			if (!_hasAnimator)
			{
				_animator = GetComponent<Animator>();
				_hasAnimator = _animator;
			}

			return _animator;
		}
		
		set
		{
			_animator = value;
			_hasAnimator = _animator;
		}
	}


	/// <summary>
	/// Becomes true only once the application begins quitting, and is never reset here. This lets
	/// subclasses tell shutdown apart from ordinary teardown.
	/// </summary>
	[HideInInspector] protected bool _hasQuit;
	/// <summary>
	/// Overrides must call the base method, or _hasQuit never becomes true.
	/// </summary>
	protected virtual void OnApplicationQuit()
	{
		_hasQuit = true;
	}
}
