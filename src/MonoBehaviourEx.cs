using UnityEngine;

/// <summary>
/// Базовый класс для всех MonoBehaviour'ов.
/// </summary>
public class MonoBehaviourEx : MonoBehaviour
{
	/// <summary>
	/// Кэш компонента InputSink данного объекта.
	/// </summary>
	protected InputSink cachedSink;

	/// <summary>
	/// Входящая точка самого себя. Обращение через extension'ы.
	/// </summary>
	public virtual InputSink InputSink
	{
		get
		{
			// The cached sink is returned when present. Otherwise the extension is asked on every
			// access, and the result is not cached.
			if (cachedSink != null)
				return cachedSink;
			else
				return gameObject.InputSink();
		}
	}

	/// <summary>
	/// Входящая точка самого себя. Обращение через extension'ы. В случае несуществования InputSink,
	/// создает его.
	/// </summary>
	public virtual InputSink InputSinkSafe
	{
		get
		{
			// The sink is created on first access and cached, so later InputSink reads return it.
			if (cachedSink == null)
				cachedSink = gameObject.AddInputSinkIfNeeded();

			return cachedSink;
		}
	}

	/// <summary>
	/// Спрайт. Обращение через extension'ы.
	/// </summary>
	public virtual tk2dBaseSprite Sprite
	{
		get
		{
			return gameObject.Sprite();
		}
	}

	/// <summary>
	/// Текст. Обращение через extension'ы.
	/// </summary>
	public virtual tk2dTextMesh Text
	{
		get
		{
			return gameObject.Text();
		}
	}

	/// <summary>
	/// Контроллер данного объекта. Обращение через extension'ы.
	/// </summary>
	public virtual ViewController ViewController
	{
		get
		{
			return gameObject.ViewController();
		}
	}

	/// <summary>
	/// Корень всего дерева UI, содержащего в себе данный объект. Null в случае если данный объект не
	/// связан с UI. Обращение через extension'ы.
	/// </summary>
	public virtual UIRoot UIRoot
	{
		get
		{
			return gameObject.UIRoot();
		}
	}

	/// <summary>
	/// Панель, содериащая данный объект. Null в случае если данный объект не связан с UI.
	/// Обращение через extension'ы.
	/// </summary>
	public virtual UIPanel UIPanel
	{
		get
		{
			return gameObject.UIPanel();
		}
	}

	/// <summary>
	/// Базовый класс для виджетов NGUI. Обращение через extension'ы.
	/// </summary>
	public virtual UIWidget UIWidget
	{
		get
		{
			return gameObject.UIWidget();
		}
	}

	/// <summary>
	/// Спрайт UI. Обращение через extension'ы.
	/// </summary>
	public virtual UISprite UISprite
	{
		get
		{
			return gameObject.UISprite();
		}
	}

	/// <summary>
	/// Текстовое поле UI. Обращение через extension'ы.
	/// </summary>
	public virtual UILabel UILabel
	{
		get
		{
			return gameObject.UILabel();
		}
	}

	/// <summary>
	/// Дайный класс отвечает за верную работу в системе отсечений для ортогональной камеры.
	/// </summary>
	public virtual SceneLayer SceneLayer
	{
		get
		{
			return gameObject.SceneLayer();
		}
	}

	/// <summary>
	/// Метод вызывается при старте. Иницилизирует локальные связи внутри компонента.
	/// </summary>
	protected virtual void Awake()
	{
		// This caches whatever sink exists at Awake. If there is none the field stays null and
		// InputSink keeps looking it up.
		cachedSink = this.InputSink;
	}

	/// <summary>
	/// Возвращает компонент из дочернего объекта.
	/// Т.к. loadFromMan на части объектов больше не вызывается, опасно использовать для компонентов
	/// InputSink, PlayerPrefabInitiator, UIWidget, UIRoot, UISprite, UILabel.
	/// </summary>
	/// <param name="childName">Child name.</param>
	/// <typeparam name="T">The 1st type parameter.</typeparam>
	public T GetComponentFromChild<T>(string childName) where T : Component
	{
		// Find looks only at direct children unless the name is a '/'-separated path. The result
		// is null when the child is missing or lacks T.
		Transform t = transform.Find(childName);
		if (t != null)
			return t.GetComponent<T>();
		else
			return null;
	}

	/// <summary>
	/// Вызывается при деинициализации объекта. Очищает кэш компонента InputSink.
	/// </summary>
	protected virtual void OnDestroy()
	{
		// The reference is dropped so a destroyed object does not keep its sink.
		cachedSink = null;
	}
}
