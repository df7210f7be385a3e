/*
 * Starts Facebook, then sends three server requests in a row through the ServerActions beside it.
 * The versions reply sets the server time and the hash, the start information loads the
 * configuration, and the save picked for the device goes into a SaveHolder kept across scene
 * loads. The save's handler loads the game scene without checking whether the other two replies
 * have come.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Facebook.Unity;

// The Preloader scene's script (on its "Canvas", beside ServerActions): server time, configuration and the device's save,
// then the game scene.
public class Preloader : MonoBehaviour {

	void Start () {
		FB.Init();

		ServerActions serverActions = GetComponent<ServerActions>();

		serverActions.GetVersions(handler => {
			Versions versions = JsonUtility.FromJson<Versions>(handler.text);
			Helpers.SetServerTime(versions.serverTime);
			GameManager.Hash = versions.hash;
		});

		serverActions.GetStartInformation(handler => {
			GameConfiguration.LoadConfigurationFromServer(new JSONObject(handler.text));
		});

		serverActions.PickSave(DeviceIdentifier.DeviceId, handler => {
			JSONObject answer = new JSONObject(handler.text);

			GameObject holder = new GameObject("SaveHolder");
			DontDestroyOnLoad(holder);

			SaveHolder saveHolder = holder.AddComponent<SaveHolder>();
			saveHolder.UserDBId = answer["id"].i;
			saveHolder.save = answer["save"].str;
			saveHolder.startSave = saveHolder.save;

			SceneManager.LoadScene("UserLocation");
		});
	}
}
