using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Обрабатывает сохранения и загрузки с сервера.
/// </summary>
public class WebDataProcessor : MonoBehaviourEx
{
	/// <summary>
	/// Информация об сохраняемых данных.
	/// </summary>
	public class SaveBlob
	{
		/// <summary>
		/// Идентификатор владельца сохраняемых данных.
		/// </summary>
		public string userID = string.Empty;
		/// <summary>
		/// Сохраняемые данные.
		/// </summary>
		public string data = string.Empty;
		/// <summary>
		/// Тэг к сохраняемым данным.
		/// </summary>
		public string tag = MainSaveTag;

		public SaveBlob(){ }

		/// <summary>
		/// Конструктор. Регистрация сохранения, которое должно сохранить сейв по умолчанию.
		/// \note Работает стандартным тэгом (см. {see MainSaveTag})
		/// </summary>
		/// <param name="user">Идентификатор владельца сохраняемых данных.</param>
		/// <param name="save">Данные к сохранению.</param>
		public SaveBlob(string user, string save)
		{
			userID = user;
			data = save;
		}

		/// <summary>
		/// Конструктор. Регистрация сохранения, которое должно сохранить сейв по адресу тэга saveTag.
		/// </summary>
		/// <param name="user">Идентификатор владельца сохраняемых данных.</param>
		/// <param name="save">Данные к сохранению.</param>
		/// <param name="saveTag">Тэг сохранения.</param>
		public SaveBlob(string user, string save, string saveTag)
		{
			userID = user;
			data = save;
			tag = saveTag;
		}
	}

	/// <summary>
	/// Формат загруженных данных с сервера.
	/// </summary>
	public class LoadedBlob
	{
		/// <summary>
		/// Загруженные данные.
		/// </summary>
		public string	data = string.Empty;
		/// <summary>
		/// Тэг загруженных данных.
		/// </summary>
		public string	tag = MainSaveTag;

		public LoadedBlob()
		{
		}

		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="loadedData">Загруженные данные.</param>
		/// <param name="loadedTag">Тэг загруженных данных.</param>
		public LoadedBlob(string loadedData, string loadedTag)
		{
			data = loadedData;
			tag = loadedTag;
		}
	}

	/// <summary>
	/// Функция обратного вызова для колбэка при загрузке данных.
	/// </summary>
	/// <param name="user">Идентификатор владельца данных.</param>
	/// <param name="loadedData">Загруженные данные.</param>
	public delegate void OnLoadedDelegate(string user, string tag, LoadedBlob loadedData);

	/// <summary>
	/// Сохранения, загружаемые в сейв по умолчанию.
	/// Точку входа в данный класс следует обнаружить в соотвествующем
	/// классе (см. {see PlayersManager.Player})
	/// </summary>
	/// <remarks>Сейчас пользовательские (User) шары хранятся внутри данного тэга, а публичные (Shared)
	/// в собственных таговых файлах.</remarks>
	public const string MainSaveTag = "allData";

	/// <summary>
	/// Является ли данный процессор отвечающим за публичное сетевое хранилище.
	/// </summary>
	[System.NonSerialized]public bool IsShared;
	/// <summary>
	/// Число сохранений, идущих в данный момент в данном процессоре.
	/// </summary>
	protected int savingCount = 0;
	/// <summary>
	/// Настройки ES2Web соединения с сервером.
	/// </summary>
	protected ES2Settings settings;

	#region singleton stuff
	/// <summary>
	/// There are two static slots: Init fills instance and InitShared fills sharedInstance. A later
	/// Init of the same kind replaces the earlier processor.
	/// </summary>
	protected static WebDataProcessor instance = null;
	protected static WebDataProcessor sharedInstance = null;
	#endregion

	/// <summary>
	/// Префикс адреса для сетевых пользовательских данных (адрес сервера).
	/// </summary>
	protected string		urlPrefix = "http://mp1.savehost.example/?webfilename=";
	/// <summary>
	/// Префикс адреса для сетевых публичных данных (адрес сервера).
	/// </summary>
	protected string		urlSharedPrefix = "http://mp.savehost.example/?webfilename=";
	/// <summary>
	/// Начальный адрес для сохранений.
	/// </summary>
	protected string urlScheme = string.Empty;

	/// <summary>
	/// Очередь данных к сохранению (по одному на пользователя).
	/// </summary>
	protected Dictionary<string, SaveBlob> savesQueue = new Dictionary<string, SaveBlob>();

	/// <summary>
	/// Текущий ID, чью информацию хранит данный процессор.
	/// </summary>
	protected static string UserID{ get { return InstancesManager.Settings.GetUniqueUserID (); } }
	
	/// <summary>
	/// Существует ли идентификатор текущего пользователя.
	/// </summary>
	public static bool HasUserID{ get { return UserID != string.Empty; } }
	/// <summary>
	/// В данный момент в данном процессоре идет сохранение данных.
	/// </summary>
	public bool IsSaving { get { return savingCount > 0; } }
	/// <summary>
	/// Instance of processor responsible for main user server storage.
	/// </summary>
	public static WebDataProcessor	Instance{ get{ return instance; } }
	/// <summary>
	/// Instance of processor for shared data.
	/// </summary>
	public static WebDataProcessor	SharedInstance{ get{ return sharedInstance; } }

	public void Init()
	{
		Init (InstancesManager.Settings.mainStorageURL, InstancesManager.Settings.webStoragePassword);
	}

	public void InitShared()
	{
		Init (InstancesManager.Settings.sharedStorageURL, InstancesManager.Settings.webStoragePassword, "ES2", true);
	}

	/// <summary>
	/// Инициализация процессора. Данный метод вызывает {see MonoBehaviour.StartCoroutine()} для запуска
	/// цикла {see MainCycle()}, обеспечивающего сохранение данных.
	/// </summary>
	/// <param name="url">Начальный адрес ответственного хранилища.</param>
	protected void Init(string url, string webPassword, string webUserName = "ES2", bool isShared = false)
	{
		if (isShared)
			sharedInstance = this;
		else
			instance = this;

		urlScheme = url;
		IsShared = isShared;

		settings = new ES2Settings ();
		// ES2 encryption is off; the password and username go with every ES2Web request made with
		// these settings.
		settings.encrypt = false;
		settings.webPassword = webPassword;
		settings.webUsername = webUserName;

		if(!isShared) //shared данные только загружаются
			StartCoroutine (MainCycle ());
	}

	/// <summary>
	/// Основной цикл. Обрабатывает очередь данных к сохранению (1 элемент единожды за цикл).
	/// </summary>
	protected IEnumerator MainCycle()
	{
		// At most one queued upload runs at a time, and it is awaited before the next is picked.
		// When the queue is idle the loop checks again every 0.5 s.
		while (true) 
		{
			SaveBlob blob = null;

			// The break right after the write is needed, because changing the dictionary
			// invalidates the enumerator. The key stays with a null value, so a later Save
			// overwrites it.
			foreach (KeyValuePair<string, SaveBlob> saveInfo in savesQueue)
				if (saveInfo.Value != null) {
					blob = saveInfo.Value;
					savesQueue [saveInfo.Key] = null;
					break;
				}

			if (blob != null)
				yield return StartCoroutine (UploadString (blob.userID, blob.data, blob.tag));
			else
				yield return new WaitForSeconds (0.5f);
		}
	}

	/// <summary>
	/// Сохраняет данные игрока по умолчанию.
	/// </summary>
	/// <param name="data">Сохраняемые данные.</param>
	public void Save(string data)
	{
		Save (UserID, data);
	}

	/// <summary>
	/// Регистрирует сохранение для данного пользователя (добавляет в очередь).
	/// \note Работает стандартным тэгом (см. {see MainSaveTag})
	/// </summary>
	/// <param name="userID">Идентификатор владельца сохраняемых данных.</param>
	/// <param name="data">Сохраняемые данные.</param>
	public void Save(string userID, string data)
	{
		Save(userID, data, MainSaveTag);
	}

	/// <summary>
	/// Регистрирует сохранение для данного пользователя (добавляет в очередь).
	/// </summary>
	/// <param name="userID">Идентификатор владельца сохраняемых данных.</param>
	/// <param name="data">Сохраняемые данные.</param>
	/// <param name="tag">Тэг сохранения.</param>
	public void Save(string userID, string data, string tag)
	{
		var info = new SaveBlob (userID, data, tag);
		// The latest data per user win. An earlier unsent blob for that user is dropped, even
		// under a different tag.
		if (savesQueue.ContainsKey (userID))
			savesQueue [userID] = info;
		else
			savesQueue.Add (userID, info);
	}

	/// <summary>
	/// Сохраняет в публичное хранилище данные текущего игрока.
	/// </summary>
	public void SaveShared(string tag, string data, Action<bool> OnSaved)
	{
		// Shared saves bypass the queue and start at once, so several may run in parallel.
		StartCoroutine (UploadString (UserID, data, tag, OnSaved));
	}

	/// <summary>
	/// Сохраняет в публичное хранилище данные переданного ID.
	/// </summary>
	public void SaveShared(string user, string tag, string data, Action<bool> OnSaved)
	{
		StartCoroutine (UploadString (user, data, tag, OnSaved));
	}

	/// <summary>
	/// Отсылает на сервер данные.
	/// </summary>
	/// <param name="userID">Идентификатор владельца сохраняемых данных.</param>
	/// <param name="data">Сохраняемые данные.</param>
	protected IEnumerator UploadString (string userID, string data, string tag, Action<bool> OnSaved = null)
	{
		// savingCount covers both queued and shared uploads, so IsSaving is true while any of them
		// runs.
		savingCount++;
		// For user "42" and MainSaveTag this gives urlScheme + "42.sav&tag=allData".
		string url = urlScheme + userID + ".sav";
		url = url + "&tag=" + tag;

		ES2Web web = new ES2Web(url, settings);
		yield return StartCoroutine (web.Upload (data));
		// A failed upload is only logged; the blob is not queued again.
		if (web.isError)
			Debug.Log (web.errorCode + ":" + web.error + ": " + userID);

		if (OnSaved != null)
			OnSaved (!web.isError);
		savingCount--;
	}

	/// <summary>
	/// Загружает сейв по умолчанию сохраненного игрока.
	/// Работает стандартным тэгом (см. {see MainSaveTag})
	/// </summary>
	/// <param name="OnDataLoaded">Колбэк, вызываемый при завершении загрузки.</param>
	public void Load(OnLoadedDelegate OnDataLoaded)
	{
		StartCoroutine (LoadString (UserID, OnDataLoaded));
	}

	/// <summary>
	/// Загружает сохранение данного игрока.
	/// </summary>
	/// <param name="userID">Идентификатор владельца данных.</param>
	/// <param name="OnDataLoaded">Колбэк, вызываемый при завершении загрузки.</param>
	public void Load(string userID, OnLoadedDelegate OnDataLoaded)
	{
		StartCoroutine (LoadString (userID, OnDataLoaded));
	}

	/// <summary>
	/// Загружает сохранение данного игрока по данному тэгу.
	/// </summary>
	/// <param name="userID">Идентификатор владельца данных.</param>
	/// <param name="tag">Тэг загруженных данных.</param>
	/// <param name="OnDataLoaded">Колбэк, вызываемый при завершении загрузки.</param>
	public void Load(string userID, string tag, OnLoadedDelegate OnDataLoaded)
	{
		StartCoroutine (LoadString (userID, OnDataLoaded, tag));
	}

	/// <summary>
	/// Загружает сейв по умолчанию сохраненного игрока. Данный метод просто вызывает LoadString(userID, OnDataLoaded, MainSaveTag).
	/// </summary>
	/// <param name="userID">Идентификатор владельца данных.</param>
	/// <param name="OnDataLoaded">Колбэк, вызываемый при завершении загрузки.</param>
	protected IEnumerator LoadString (string userID, OnLoadedDelegate OnDataLoaded)
	{
		// This returns the inner iterator directly, using the default tag.
		return LoadString (userID, OnDataLoaded, MainSaveTag);
	}

	/// <summary>
	/// Загружает публичные данные текущего пользователя.
	/// </summary>
	public void LoadShared(string tag, OnLoadedDelegate OnDataLoaded)
	{
		StartCoroutine(LoadString(UserID, OnDataLoaded, tag));
	}

	/// <summary>
	/// Загружает публичные данные переданного пользователя.
	/// </summary>
	public void LoadShared(string user, string tag, OnLoadedDelegate OnDataLoaded)
	{
		StartCoroutine(LoadString(user, OnDataLoaded, tag));
	}

	/// <summary>
	/// Загружает сохранение данного игрока по данному тэгу.
	/// </summary>
	/// <param name="userID">Идентификатор владельца данных.</param>
	/// <param name="tag">Тэг загруженных данных.</param>
	/// <param name="OnDataLoaded">Колбэк, вызываемый при завершении загрузки.</param>
	protected IEnumerator LoadString (string userID, OnLoadedDelegate OnDataLoaded, string tag)
	{
		string url = urlScheme + userID + ".sav";

		//generate our unique save filename for our user.
		//then append the url scheme for our server
		if (!string.IsNullOrEmpty (tag))
			url = url + "&tag=" + tag;

		ES2Web web = new ES2Web(url, settings);
		yield return StartCoroutine(web.Download());
		LoadedBlob data = null; //данные об загруженном
		if (!web.isError) {
			try{
				// Parse errors are swallowed, and data stay null as if nothing were stored.
				data = new LoadedBlob(web.Load<string>(tag), tag);
			}
			catch(System.Exception){
			}
		}else {
			int errCode = -1;
			// TryParse writes 0 on failure, so a non-numeric code is treated as 0 and logged as an
			// error.
			int.TryParse (web.errorCode, out errCode);
			// According to es2 sources ERR_FILE_NOT_FOUND = 5
			if (errCode != 5) {
				// On the shared processor code 4 is retried after 1 s in a new coroutine, and this
				// one ends without calling back. The retry delivers the callback, and retries
				// repeat for as long as code 4 comes back.
				if (errCode == 4 && IsShared) {
					Debug.Log ("Shared data " + tag + " is locked.");
					yield return new WaitForSeconds (1.0f);
					StartCoroutine (LoadString (userID, OnDataLoaded, tag));
					yield break;
				} else
					Debug.LogError (web.errorCode + ":" + web.error + ": " + userID);
			}
		}

		// Any error or missing data gives null here. The tag passed is always the one requested.
		if (OnDataLoaded != null)
			OnDataLoaded (userID, tag, data);
	}

	/// <summary>
	/// Удаляет с сервера сохранение данного игрока (по умолчанию для текущего игрока).
	/// </summary>
	public void Delete()
	{
		// An empty tag leaves out the &tag parameter. Deletion has no callback, and errors other
		// than 5 are only logged.
		StartCoroutine (DeleteSave (UserID, string.Empty));
	}

	/// <summary>
	/// Удаляет с сервера сохранение данного игрока по данному тэгу (для текущего игрока).
	/// </summary>
	public void Delete(string tag)
	{
		StartCoroutine (DeleteSave (UserID, tag));
	}

	/// <summary>
	/// Удаляет с сервера сохранение данного игрока по данному тэгу.
	/// </summary>
	/// <param name="userID">Идентификатор владельца данных.</param>
	/// <param name="tag">Тэг удаляемых данных.</param>
	public void Delete(string userID, string tag)
	{
		StartCoroutine(DeleteSave(userID, tag));
	}

	/// <summary>
	/// Удаляет с сервера сохранение данного игрока.
	/// Работает стандартным тэгом (см. {see MainSaveTag})
	/// </summary>
	/// <param name="userID">Идентификатор владельца данных.</param>
	protected IEnumerator DeleteSave (string userID, string tag)
	{
		string url = urlScheme + userID + ".sav";

		if (!string.IsNullOrEmpty (tag))
			url = url + "&tag=" + tag;

		ES2Web web = new ES2Web(url, settings);
		yield return StartCoroutine(web.Delete());
		if (web.isError) {
			int errCode = -1;
			int.TryParse (web.errorCode, out errCode);
			// According to es2 sources ERR_FILE_NOT_FOUND = 5
			if (errCode != 5)
				Debug.LogError (web.errorCode + ":" + web.error + ": " + userID);
		}
	}

	/// <summary>
	/// Загружает на локачльное устройство список всех существующих на сервере сохранений.
	/// </summary>
	/// <param name="onIDsLoaded">Колбэк, вызываемый при завершении загрузки.</param>
	public void LoadFilesIDs(Action<string[]> onIDsLoaded)
	{
		StartCoroutine (LoadIDs (onIDsLoaded));
	}
	/// <summary>
	/// Загружает на локачльное устройство список всех существующих на сервере сохранений (реальная работа).
	/// </summary>
	/// <param name="onIDsLoaded">Колбэк, вызываемый при завершении загрузки.</param>
	IEnumerator LoadIDs(Action<string[]> onIDsLoaded)
	{
		// The bare urlScheme, with no file name, asks for the list of all stored files.
		ES2Web web = new ES2Web(urlScheme, settings);
		yield return StartCoroutine(web.DownloadFilenames());
		if (web.isError){
			Debug.LogError(web.errorCode + ":" + web.error);
			// The callback gets null on error and the file names otherwise.
			if (onIDsLoaded != null)
				onIDsLoaded (null);
			yield break;
		}

		var filenames = web.GetFilenames();
		if (onIDsLoaded != null)
			onIDsLoaded (filenames);
	}
}
