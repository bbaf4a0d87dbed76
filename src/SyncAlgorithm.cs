using System;
using UnityEngine;

/// <summary>
/// Base sync: it loads the shared blob for a tag, merges it with the local save and uploads the
/// result. Subclasses supply the tag, allocation and deserialization; the base returns an empty tag
/// and nulls.
/// </summary>
public class SyncAlgorithm
{
	protected CurrentGameState	saveData;
	protected Action<string, ISharedData> 	onSharedDataLoaded; //на случай если вызывающему хочется получить в обратку загруженную шару
	protected Action<bool>		onSaved;
	/// <summary>
	/// Будут ли только загружены данные.
	/// </summary>
	protected bool onlyLoad = false;
	/// <summary>
	/// ID пользователя, для которого делается синхронизация.
	/// </summary>
	protected string userID = string.Empty;

	/// <summary>
	/// Конструктор. Вызвает forced создание шары
	/// </summary>
	/// <param name="OnSaved">Вызывается при сохранении сетевой шары</param>
	public SyncAlgorithm(Action<bool> OnSaved)
	{
		onSaved = OnSaved;
	}

	/// <summary>
	/// Конструктор.
	/// </summary>
	/// <param name="OnSharedDataLoaded">Вызывается при загрузке сетевой шары</param>
	/// <param name="OnSaved">Вызывается при сохранении сетевой шары</param>
	public SyncAlgorithm(Action<string, ISharedData> OnSharedDataLoaded, Action<bool> OnSaved)
	{
		onSharedDataLoaded = OnSharedDataLoaded;
		onSaved = OnSaved;
	}

	/// <summary>
	/// Конструктор. Для случаев, когда нужно только синхронизировать шару для указанного пользователя.
	/// </summary>
	/// <param name="UID">ID пользователя.</param>
	/// <param name="OnSharedDataLoaded">Вызывается при загрузке сетевой шары</param>
	/// <param name="OnSaved">Вызывается при сохранении сетевой шары</param>
	public SyncAlgorithm(string UID, Action<string, ISharedData> OnSharedDataLoaded, Action<bool> OnSaved)
	{
		userID = UID;
		onSharedDataLoaded = OnSharedDataLoaded;
		onSaved = OnSaved;
	}

	/// <summary>
	/// Конструктор. Для случаев, когда нужно только синхронизировать шару для указанного пользователя.
	/// </summary>
	/// <param name="UID">ID пользователя.</param>
	/// <param name="OnlyLoad">Только загрузить шару, но не устанавливать локальную.</param>
	/// <param name="OnSharedDataLoaded">Вызывается при загрузке сетевой шары</param>
	/// <param name="OnSaved">Вызывается при сохранении сетевой шары</param>
	public SyncAlgorithm(string UID, bool OnlyLoad, Action<string, ISharedData> OnSharedDataLoaded, Action<bool> OnSaved)
	{
		userID = UID;
		onlyLoad = OnlyLoad;
		onSharedDataLoaded = OnSharedDataLoaded;
		onSaved = OnSaved;
	}

	/// <summary>
	/// Данная функция вызывается при старте синхронизации. Предоставляет алгоритму объект,
	/// для которого нужно сделать синхронизацию (локальный процесс).
	/// Также данная функция вызывается, если нужно сохраниться по умолчанию, без какой-либо специфичной
	/// информации по шарам.
	/// </summary>
	/// <param name="sourceSave">Source save.</param>
	public void Init(CurrentGameState sourceSave)
	{
		saveData = sourceSave;
	}

	/// <summary>
	/// Данная функция вызывается для начала синхронизации.
	/// </summary>
	public virtual void Sync()
	{
		// An empty userID means the current user.
		if (string.IsNullOrEmpty (userID)) {
			WebDataProcessor.SharedInstance.LoadShared (GetDataTag (), OnSharedSaveLoaded);
		} else
			WebDataProcessor.SharedInstance.LoadShared (userID, GetDataTag (), OnSharedSaveLoaded);
	}

	/// <summary>
	/// Метод вызывается при загрузке шары по умолчанию. Вызывает аллокацию сетевого процесса
	/// и сохранение его.
	/// </summary>
	/// <param name="data">Data.</param>
	public void OnSharedSaveLoaded(string UserID, string tag, WebDataProcessor.LoadedBlob data)
	{
		ISharedData shd = null;

		// A null blob means nothing came from the server, either missing or unreadable.
		if (data != null) { //шара уже существует в сети
			shd = Deserialize (data.data);
		} 

		// The callback gets the server state, or null, before any merge.
		if (onSharedDataLoaded != null) //если вызывающий ждет загрузку данных, то сообщаем ему, что данные загружены
			onSharedDataLoaded (UserID, shd);

		if(!onlyLoad){
			// When the server has no copy, a default shared object is built from the local save.
			if (shd == null) { //либо шара появилась, либо ее не было изначально
				shd = AllocateDefault ();
				shd.Init (saveData);
			} else {
				//если текущий игрок не является тем же игроком, от имени которого шара была загружена
				//то мы не выполняем полный синк, а просто забираем все шаровские данные из шаровского Process
				//и записываем их в локальный процесс и локальные данные шары, которые потом будут в нужном формате загружены на сервер
				var userInfo = saveData.GenericDataStorage.GetData<string>("PlayerInfo");
				// When the save is tagged with another user's ID, all shared data replace local
				// data and the tag is rewritten to the current user. An empty or matching tag gets
				// a normal merge.
				if(!string.IsNullOrEmpty(userInfo) && userInfo != InstancesManager.Settings.GetUniqueUserID())
				{
					shd.ReplaceAllFromShared();
					saveData.GenericDataStorage["PlayerInfo"] = InstancesManager.Settings.GetUniqueUserID();
				}
				else
					shd.Sync ();
			}
		}

		//сохраняем на сервере
		if(!onlyLoad)
			WebDataProcessor.SharedInstance.SaveShared (UserID, tag, shd != null ? Serialization.SerializeBSONToString (shd) : string.Empty, OnSaved);
	}

	protected void OnSaved(bool res)
	{
		if (onSaved != null)
			onSaved (res);
	}

	/// <summary>
	/// Возвращает имя тага к которому привязываются сетевые данные (по умолчанию пустое).
	/// </summary>
	protected virtual string GetDataTag()
	{
		return string.Empty; //на данный момент шара по умолчанию хранится в главном сейве с тэгом == MainSaveTag
	}

	/// <summary>
	/// Данная функция вызывается, если шары на сервере еще не было и нужно ее аллоцировать.
	/// </summary>
	protected virtual ISharedData AllocateDefault()
	{
		return null;
	}

	/// <summary>
	/// Данная функция вызывается для десериализации игрового процесса полученного с сервера.
	/// </summary>
	/// <param name="data">Данные.</param>
	protected virtual ISharedData Deserialize(string data)
	{
		return null;
	}
}
