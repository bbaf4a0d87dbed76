using System;
using System.IO;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using Newtonsoft.Json;

/// <summary>
/// The players list is stored as players.dat under SavePath. Each player's game is stored in its
/// own folder named by id, e.g. id 3 gives SavePath/3/game.sav.
/// </summary>
public class PlayersManager : ICoreManager
{
	/// <summary>
	/// Используется ли для хранения игрового прогресса локальное хранилище.
	/// </summary>
	public static bool			UseLocalStorage = true;
	/// <summary>
	/// Игрок. Сериализуемый клас.
	/// </summary>
	[JsonObject]
	public class Player
	{
		/// <summary>
		/// Сохраненная к игроку игра.
		/// </summary>
		[JsonIgnore]
		protected CurrentGameState	saveData;
		/// <summary>
		/// Имя игрока.
		/// </summary>
		public string				name;
		/// <summary>
		/// Уникальный в местной популяции идентификатор.
		/// </summary>
		public uint					id;

		/// <summary>
		/// Событие, которое вызывается, когда сохраненная для данного игрока игра была загружена.
		/// </summary>
		public event Action OnSaveWasLoaded;

		public Player()
		{
			name = string.Empty;
			id = 0;
		}

		/// <param name="plName">Имя игрока.</param>
		/// <param name="plID">Уникальный ID игрока.</param>
		public Player(string plName, uint plID)
		{
			name = plName;
			id = plID;
		}

		/// <summary>
		/// Сохраненная к игроку игра. null в случае, если сохранения как такового не было (не совпало с {see HasSaves()})
		/// </summary>
		[JsonIgnore]
		public CurrentGameState		SaveData{ get{ return saveData; } }

		/// <summary>
		/// Путь до сохраненного файла игрока.
		/// </summary>
		[JsonIgnore]
		public string		SavePath{ get{ return InstancesManager.PlayersManager.SavePath + "/" + id.ToString() + "/" + "game.sav"; }}
		/// <summary>
		/// Папка локального хранилища с данными игрока.
		/// </summary>
		[JsonIgnore]
		public string		SaveDirectory{ get{ return InstancesManager.PlayersManager.SavePath + "/" + id.ToString(); }}

		/// <summary>
		/// Сохранить игровой процесс для данного игрока.
		/// </summary>
		public bool Save()
		{
			// There is nothing to save before Load or Reset, or after Clear.
			if (saveData == null)
				return false;

			if (UseLocalStorage) { //сохраняем локально
				try {
					if (!Directory.Exists (SaveDirectory))
						Directory.CreateDirectory (SaveDirectory);

					saveData.SaveToFile (SavePath);
				} catch (Exception e) {
					Debug.Log ("Error during saving game from player " + name + ": " + e.Message);
					return false;
				}
			} else {
				// Web saving only queues the data. True is returned before the upload has
				// happened.
				WebDataProcessor.Instance.Save (saveData.SaveToData());
			}

			return true;
		}

		/// <summary>
		/// Загружает описанный в {link SaveData} процесс.
		/// </summary>
		public bool Load()
		{
			var res = true;

			if (UseLocalStorage) { //уммение работать с локальным хранилищем всегда присутствует для игроков
				if (HasSaves ()) {
					try {
						// A fresh state comes from settings and is then filled from the file. A
						// false from LoadFromFile becomes the result.
						saveData = InstancesManager.Settings.GetCGS ();
						res = saveData.LoadFromFile (SavePath, false);
					} catch (Exception e) {
						Debug.Log ("Error during loading game for player " + name + ": " + e.Message);
						res = false;
					}
				} else
					Reset ();

				Sync (true); //при загрузке локального сейва, обязательно синхронизируемся
			} else {
				Debug.Log ("Loading from web.");
				// Loading from the web is asynchronous: Load returns true before any data arrive,
				// and SaveData changes only in OnSaveLoadedFromWeb.
				WebDataProcessor.Instance.Load (OnSaveLoadedFromWeb);
			}

			return res;
		}

		/// <summary>
		/// Вызывается при завершении загрузки по умолчанию сейва.
		/// </summary>
		/// <param name="SaveData"></param>
		private void OnSaveLoadedFromWeb(string UserID, string tag, WebDataProcessor.LoadedBlob data)
		{
			// A blob is accepted only under MainSaveTag and only if it parses. Otherwise the
			// earlier saveData, or a reset state, is kept.
			if (data != null && tag == WebDataProcessor.MainSaveTag) {
				var cgs = InstancesManager.Settings.GetCGS ();
				if (cgs.LoadFromData (data.data, false))
					saveData = cgs;
			}

			if (saveData == null)
				Reset ();

			Sync (true);
		}

		/// <summary>
		/// res is ignored. OnSaveWasLoaded fires after the shared save, or at once when there is no
		/// shared sync.
		/// </summary>
		void OnSharedSaved(bool res)
		{
			if (OnSaveWasLoaded != null)
				OnSaveWasLoaded ();
		}

		/// <summary>
		/// Вызывает синхронизацию для переданного алгоритма синхронизации.
		/// </summary>
		/// <param name="algorithm">Используемый алгоритм синхронизации.</param>
		public void SyncShared(SyncAlgorithm algorithm)
		{
			algorithm.Init (saveData);
			algorithm.Sync ();
		}

		/// <summary>
		/// Вызывает синхронизацию игрового процесса игрока с используемым алгоритмом синхронизации.
		/// </summary>
		public void Sync()
		{
			Sync (false);
		}

		/// <summary>
		/// Вызывает синхронизацию игрового процесса игрока с используемым алгоритмом синхронизации.
		/// </summary>
		/// <param name="fireSavedCallback">Необходимо ли вызвать колбэк, как будто данные были сохранены? Сделано для способа синхронизации только чтением.</param>
		public void Sync(bool fireSavedCallback)
		{
			var sync_alg = InstancesManager.Settings.GetDefaultSyncAlgorithm (OnSharedSaved);
			// Shared sync needs a user ID, useSharedWebStorage and an algorithm. Without them the
			// loaded event fires directly, but only when fireSavedCallback is set.
			if (WebDataProcessor.HasUserID && InstancesManager.Settings.useSharedWebStorage && sync_alg != null)
				SyncShared (sync_alg);
			else
				if (fireSavedCallback)
					OnSharedSaved (true);
		}

		/// <summary>
		/// Есть ли для данного игрока сохраненные прогрессы.
		/// </summary>
		public bool HasSaves()
		{
			return File.Exists (SavePath);
		}

		/// <summary>
		/// Сбрасывает состояние игрока на первый запуск.
		/// </summary>
		public void Reset()
		{
			saveData = InstancesManager.Settings.GetCGS ();
			saveData.Init (false);
		}

		/// <summary>
		/// Делает {see SaveData} равным null.
		/// </summary>
		public void Clear()
		{
			saveData = null;
		}
	}

	/// <summary>
	/// Chain of players info. Serializable class.
	/// </summary>
	[JsonObject]
	public class PlayersData
	{
		/// <summary>
		/// Список всех игроков.
		/// </summary>
		public List<Player>	players;
		/// <summary>
		/// Текущий игрок.
		/// </summary>
		public uint			currentPlayer;
		/// <summary>
		/// Какой уникальный ID будет назначен при вызове {see AddPlayer()}.
		/// </summary>
		public uint			curMaxID = 1;

		public PlayersData()
		{
			players = new List<Player>();
		}

		/// <summary>
		/// Список всех игроков.
		/// </summary>
		/// <value>The players.</value>
		[JsonIgnore]
		public List<Player> Players{ get { return players; }}
		/// <summary>
		/// Текущий игрок.
		/// </summary>
		/// <value>The current player.</value>
		[JsonIgnore]
		public Player CurrentPlayer{
			get{ 
				foreach (var player in players)
					if (player.id == currentPlayer)
						return player;

				return null;
			}
			set{
				// Players not in the list are ignored. Contains compares by reference, and a null
				// value is ignored because the && short-circuits.
				if (players.Contains (value) && currentPlayer != value.id)
					currentPlayer = value.id;
			}
		}

		/// <summary>
		/// Добавляет игрока по имени.
		/// </summary>
		/// <param name="name">Имя.</param>
		/// <returns>Возвращает null в случае если в комманде присутствует игрок с данным именем.</returns>
		public Player AddPlayer(string name)
		{
			// Names are unique. A duplicate returns null without using up an ID.
			foreach(var player in players)
				if (player.name == name)
					return null; //два игрока с одинаковым именем в пределах одного прекута не может быть

			// This is a post-increment: on a fresh PlayersData the first player gets 1 and
			// curMaxID becomes 2.
			var res = new Player (name, curMaxID++);
			players.Add (res);
			return res;
		}

		/// <summary>
		/// Удаляет игрока по имени.
		/// </summary>
		/// <param name="name">Имя.</param>
		public void RemovePlayer(string name)
		{
			for (int i = 0; i<players.Count; i++)
				if (players[i].name == name)
				{
					// Only the first match is removed. currentPlayer and the player's files are
					// left unchanged.
					players.RemoveAt (i);
					return;
				}
		}

		/// <summary>
		/// Получить игрока по имени.
		/// </summary>
		/// <returns>Возвращает null в случае если в комманде такой игрок отсутствует.</returns>
		public Player GetPlayer(string name)
		{
			foreach(var player in players)
				if (player.name == name)
					return player;

			return null;
		}

		/// <summary>
		/// Получить игрока по ID.
		/// </summary>
		/// <returns>Возвращает null в случае если в комманде такой игрок отсутствует.</returns>
		public Player GetPlayer(uint id)
		{
			foreach (var player in players)
				if (player.id == id)
					return player;

			return null;
		}

		/// <summary>
		/// Возвращает количество имеющихся игроков.
		/// </summary>
		public int GetPlayersCount()
		{
			return players.Count;
		}

		/// <summary>
		/// Возвращает ID, который может использоваться для игрока.
		/// </summary>
		/// <returns>The player I.</returns>
		public uint GeneratePlayerID()
		{
			// This uses up an ID exactly as AddPlayer does.
			return curMaxID++;
		}
	}

	/// <summary>
	/// Содержит информацию об игроках.
	/// </summary>
	[JsonProperty]
	protected PlayersData	players;
	/// <summary>
	/// Папка, в которую сохраняются и из которой грузятся все данные о игроках.
	/// </summary>
	public string saveFolder = "Saves";

	public PlayersManager()
	{
	}

	/// <summary>
	/// Хранилище данных о игроках.
	/// </summary>
	[JsonIgnore]
	public PlayersData Players{ get { return players; } }

	#region ICoreManager implementation

	public virtual bool Init ()
	{
		try {
			// The data start empty, so a missing or unreadable players.dat leaves an empty list.
			players = new PlayersData ();
			if (UseLocalStorage)
				Load ();
		} catch (Exception e) {
			Debug.Log("Cant initialize PlayersManager: " + e.Message);
			return false;
		}
		return true;
	}

	#endregion

	/// <summary>
	/// Полный путь до папки, в которую сохраняются все данные.
	/// </summary>
	[JsonIgnore]
	public string SavePath
	{
		get { return Application.persistentDataPath + "/" + saveFolder; }
	}

	public void Load()
	{
		var full_save_path = SavePath;
		// The folder is created here so later players.dat and per-player folders have a parent.
		if (!Directory.Exists (full_save_path))
			Directory.CreateDirectory (full_save_path);
		full_save_path = full_save_path + "/players.dat";

		if (File.Exists (full_save_path)) {
			try{
				players = Serialization.DeSerialize<PlayersData> (full_save_path);
			} catch(Exception e)
			{
				Debug.Log("Error during loading players: " + e.InnerException.Message);
			}
		}

		Debug.Log ("Save Path: " + SavePath);
	}

	public void Save()
	{
		if (!UseLocalStorage) //сохранение только на случай локального хранения данных
			return;

		try{
			var full_save_path = SavePath + "/" + "players.dat";
			Serialization.Serialize (players, full_save_path);
		}catch(Exception e) {
			Debug.Log ("Save game failed: " + e.Message);
		}
	}

	/// <summary>
	/// Сохранить всю имеющуюся информацию. Список игроков + инфу об игроке.
	/// </summary>
	public void ForceSaveCurrentPlayer()
	{
		// The list is saved first, then the current player's game.
		Save ();

		if(Players.CurrentPlayer != null)
			Players.CurrentPlayer.Save ();
	}

	public void SaveCurrentPlayer()
	{
		// Players is null until Init has run.
		if (Players != null && Players.CurrentPlayer != null)
			Players.CurrentPlayer.Save ();
	}
}
