/*
 * Loads a zipped model archive into the scene. The archive is extracted into a folder beside it,
 * model.dae is built into a mesh by ColladaImporter, model.jpg is applied as its texture, doc.kml
 * supplies the location for GPSCoords, and the mesh is then scaled, centred and given the in-model
 * UI. ImportFile and OpenFileDialog both lead to ExtractAndLoadModel, which extracts synchronously
 * and then starts the ImportModel coroutine; BeginNewModel first clears the samples and the
 * best-fit circle. The extraction sets directory and importPath for the loaders to read, tex
 * carries the texture into PrepareModel, and targetObject holds the current model until the next
 * import replaces it. Update also handles Escape, switching between the menu and the model view.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.IO;
using System.Globalization;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using UnityEngine.UI;

public class FileImport : MonoBehaviour
{
	/// <summary>
	/// Separator used in Start to build the path of temp.gvx in the application data folder.
	/// </summary>
	public static string SLASH = "/";
	public Shader legacyDiffuseShader;
	public Shader legacyTransparentShader;

	GameObject targetObject;

	public GPSCoords gps;
	/// <summary>
	/// Length, in world units, that the model's bounding-box diagonal has after PrepareModel. For
	/// example, a diagonal of 50 with the default 6 gives scale 50/6 ≈ 8.33 and a local scale of
	/// 0.12.
	/// </summary>
	public float idealScale = 6f;
	public string filePath;
	public Slider transparencySlider;
	/// <summary>
	/// Texture returned by ImportTexture and held so PrepareModel can assign it to every renderer.
	/// It is null when the archive has no model.jpg.
	/// </summary>
	Texture2D tex;
	public CircleOfBestFitBehaviour bestFitCircleController;
	public CameraControls cameraController;
	public RulerController rulerController;

	private float latitude;
	private float longitude;
	private float altitude;
	public float progress;
	public Text loadText;

	/// <summary>
	/// While this is non-null, Update shows load progress. Only DownloadFile assigns it.
	/// </summary>
	WWW www;

	private string fileContentString;
	/// <summary>
	/// Extraction folder of the current archive. ExtractModelToResourcesFolder sets it, and
	/// ImportXML and ImportTexture read it.
	/// </summary>
	private string directory;
	/// <summary>
	/// Path of the last archive extracted. ImportFile compares against it to skip a repeat
	/// extraction.
	/// </summary>
	private string importPath;

	public GameObject statusPanel;
	public GameObject banner;
	public GameObject initialView;
	public GameObject defaultButtons;
	public GameObject loadPrevButton;
	public GameObject quitButtons;
	public GameObject settingsButtons;
	public GameObject resumeButton;
	public GameObject saveButton;
	public GameObject rightPanel;
	public RayCaster rc;
	public Button resumeFromGame;
	public Button resumeFromMenu;
	public GameObject samplesContainer;
	public GameObject missingPanel;
	public FileChooser fileChooser;
	public GameObject buttonGroup;
	public GameObject UIOverlay;
	public Dropdown probeDropdown;
	public SettingsMenu settingsController;
	public Button CreditsButton;
	public Button PartnersButton;
	/// <summary>
	/// InitUI sets this. Update's Escape handling reads it to decide whether the menu can close
	/// back to the model.
	/// </summary>
	public bool UIInitialised;


	// // Use this for initialization
	void Start()
	{
		// Just another way of adding the listener within code
		transparencySlider.onValueChanged.AddListener(delegate (float f) { SetModelTransparency(transparencySlider.value); });
		// Stays false until ImportModel has built a model.
		AxisPointNorth.isImported = false;

		// When no temp.gvx exists in the application data folder, the load-previous button is
		// disabled.
		if (!File.Exists(Application.dataPath.Replace(@"/", SLASH) + SLASH + "temp.gvx"))
		{
			loadPrevButton.GetComponent<Button>().interactable = false;
		}
	}

	public void SetModelTransparency(float alpha)
	{
		// Before a model is loaded there is nothing to change.
		if (targetObject != null)
		{
			MeshRenderer[] targetRenderers = targetObject.GetComponentsInChildren<MeshRenderer>();
			// Any value other than exactly 1 switches each renderer to the transparent shader and
			// writes alpha into its material colour. A value of 1 switches back to the diffuse
			// shader. Reading mr.material gives each renderer its own material instance.
			if (alpha != 1f)
			{
				//transparent mode: Set to transparent shader
				foreach (MeshRenderer mr in targetRenderers)
				{
					mr.material.shader = legacyTransparentShader;
					var currentColor = mr.material.color;
					currentColor.a = alpha;
					mr.material.color = currentColor;
				}
			}
			else
			{
				//diffuse mode: Set to diffuse shader
				foreach (MeshRenderer mr in targetRenderers)
				{
					mr.material.shader = legacyDiffuseShader;
				}
			}
		}
	}

	public void ImportFile(string path)
	{
		transparencySlider.value = 1f; //resets the slider

		// Asking for the archive that is already extracted reuses the loaded model and only
		// restores the in-model UI.
		if (importPath == path)
		{
			InitUI();
		}
		else if (File.Exists(path))
		{
			ExtractAndLoadModel(path);
		}
		else
		{
			// Otherwise the missing-file panel offers a file chooser for a replacement archive.
			GameObject panelInstance = missingPanel;
			panelInstance.SetActive(true);
			panelInstance.GetComponentInChildren<Text>().text = "Missing .kmz file " + path;
			// The chosen file is loaded without clearing samples or the best-fit circle, unlike
			// BeginNewModel. The listener of an earlier missing file is dropped first.
			panelInstance.GetComponentInChildren<Button>().onClick.RemoveAllListeners();
			panelInstance.GetComponentInChildren<Button>().onClick.AddListener(delegate
			{
				fileChooser.setup(FileChooser.OPENSAVE.OPEN, "kmz");

				fileChooser.callbackYes = delegate (string filename)
				{
					fileChooser.gameObject.SetActive(false);
					if (File.Exists(filename))
					{
						ExtractAndLoadModel(filename);
					}
					else
					{
						Debug.Log("The file does not exist: " + filename);
					}
				};
				fileChooser.callbackNo = delegate
				{
					fileChooser.gameObject.SetActive(false);
				};
				panelInstance.SetActive(false);
			});
		}
		// This runs in every branch, including while the missing-file panel is open.
		cameraController.TopDownView();
	}

	public void OpenFileDialog()
	{
		// A file picked here goes through BeginNewModel, which clears the samples and the best-fit
		// circle before loading.
		fileChooser.setup(FileChooser.OPENSAVE.OPEN, "kmz");

		fileChooser.callbackYes = delegate (string filename)
		{
			fileChooser.gameObject.SetActive(false);
			if (File.Exists(filename))
			{
				BeginNewModel(filename);
			}
			else
			{
				Debug.Log("The file does not exist: " + filename);
			}
		};
		fileChooser.callbackNo = delegate
		{
			fileChooser.gameObject.SetActive(false);
		};
	}

	void BeginNewModel(string filename)
	{
		// Samples and the best-fit circle belong to the previous model, so they are cleared before
		// the new one loads. The true argument also finds inactive samples.
		CircleOfBestFitBehaviour.currentBFC = null;

		bestFitCircleController.Reset();

		PlaneData[] currentSamples = samplesContainer.GetComponentsInChildren<PlaneData>(true);
		foreach (PlaneData pd in currentSamples)
		{
			pd.DestroySample();
		}

		ChangeProjectText.ChangeText(filename);
		ExtractAndLoadModel(filename);
		cameraController.TopDownView();
	}

	void ExtractAndLoadModel(string filename)
	{
		filePath = filename;
		buttonGroup.SetActive(false);
		loadText.gameObject.SetActive(true);

		// Extraction runs synchronously in this frame; only reading, parsing and preparing the
		// model happen in the coroutine. The credits and partners buttons stay hidden until
		// ImportModel shows them again at its end.
		string tempPath = ExtractModelToResourcesFolder(filename);
		CreditsButton.gameObject.SetActive(false);
		PartnersButton.gameObject.SetActive(false);

		StartCoroutine(ImportModel(tempPath));
	}

	// Update is called once per frame
	void Update()
	{

		if (www != null)
		{
			progress = www.progress * 100;
			if (progress < 99)
			{
				loadText.text = "Importing Model\n" + importPath + "\n" + progress.ToString("N0") + "% complete";
			}
		}
		else if (Input.GetKeyDown(KeyCode.Escape))
		{
			// Escape from the menu closes it and re-enables sampling only once a model's UI has
			// been initialised. Before that, it closes settings and returns to the main menu.
			if (initialView.gameObject.activeInHierarchy) //From menu
			{

				if (UIInitialised)
				{
					initialView.gameObject.SetActive(false);
					RayCaster.readyToSample = true;
					settingsController.SetKCMessage();
				}
				else
				{
					settingsController.CloseSettingsAndReturnToMain();
				}
			}
			else //From game
			{

				// Escape from the model view opens the menu with the resume button and stops
				// sampling. The fifth child of defaultButtons is forced active.
				defaultButtons.SetActive(true);
				if (!this.defaultButtons.transform.GetChild(4).gameObject.active)
				{
					this.defaultButtons.transform.GetChild(4).gameObject.SetActive(true);
				}
				this.loadPrevButton.SetActive(false);
				this.quitButtons.SetActive(false);
				this.settingsButtons.SetActive(false);

				initialView.gameObject.SetActive(true);
				resumeButton.SetActive(true);

				RayCaster.readyToSample = false;
			}

		}


	}

	string ExtractModelToResourcesFolder(string path)
	{
		// For /maps/site.kmz the archive is extracted into /maps/output/site. Each archive gets
		// its own folder beside it, and importing the same archive again overwrites the same
		// files.
		string filename = Path.GetFileNameWithoutExtension(path);
		string directory = Path.GetDirectoryName(path) + "/output/" + filename;
		ExtractZipFile(path, null, directory);
		this.directory = directory;
		this.importPath = path;
		return directory;
	}

	private void PrepareModel()
	{
		loadText.text = "Preparing model...";
		// //Try to center the object
		MeshRenderer[] targetRenderers = targetObject.GetComponentsInChildren<MeshRenderer>();

		// The bounds start at extreme values so that the first renderer replaces them. The loop
		// then grows a box enclosing every renderer in world space.
		Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
		Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);

		foreach (MeshRenderer mr in targetRenderers)
		{
			// Each renderer gets the diffuse shader, the imported texture and a MeshCollider.
			mr.material.shader = legacyDiffuseShader;
			mr.material.mainTexture = tex;

			Vector3 bounds_min = mr.bounds.min;
			Vector3 bounds_max = mr.bounds.max;
			mr.gameObject.AddComponent<MeshCollider>();

			min.x = bounds_min.x < min.x ? bounds_min.x : min.x;
			min.y = bounds_min.y < min.y ? bounds_min.y : min.y;
			min.z = bounds_min.z < min.z ? bounds_min.z : min.z;

			max.x = bounds_max.x > max.x ? bounds_max.x : max.x;
			max.y = bounds_max.y > max.y ? bounds_max.y : max.y;
			max.z = bounds_max.z > max.z ? bounds_max.z : max.z;
		}

		// Example: bounds from (0,0,0) to (30,40,0) give centre (15,20,0), diagonal 50, scale 50/6
		// ≈ 8.33 and invScale 0.12. The centre scaled to (1.8,2.4,0) is subtracted from the
		// position, which puts the box centre at the origin when the object sat there.
		Vector3 center = new Vector3(min.x + (max.x - min.x) / 2, min.y + (max.y - min.y) / 2, min.z + (max.z - min.z) / 2);
		Vector3 diff = new Vector3(max.x - min.x, max.y - min.y, max.z - min.z);
		float diagonal = Vector3.Magnitude(diff);
		float scale = diagonal / idealScale;

		float invScale = 1 / scale;
		rulerController.SetScale(scale);

		center = invScale * center;
		targetObject.transform.localScale = new Vector3(invScale, invScale, invScale);
		targetObject.transform.position = targetObject.transform.position - center;

		// Setting the layer on the root does not change its children, so every descendant is moved
		// to the Model layer too.
		targetObject.layer = LayerMask.NameToLayer("Model");
		foreach (Transform trans in targetObject.GetComponentsInChildren<Transform>())
		{
			trans.gameObject.layer = LayerMask.NameToLayer("Model");
		}

		// This runs after ImportXML has filled in the location, so GPSCoords ends up holding both
		// the location and the transform applied here.
		gps.modelScale = scale; //A kludge. Ideally, we'd refactor to make the scaling more konsistent. 
		gps.modelOffset = center;
		InitUI();
	}

	void InitUI()
	{
		// Hides the loading text and the menu, then enables the buttons, save and resume controls,
		// panels, ray caster, camera and samples for working on the model.
		buttonGroup.SetActive(false);
		loadText.gameObject.SetActive(false);
		initialView.GetComponent<Image>().enabled = true;
		initialView.gameObject.SetActive(false);

		buttonGroup.gameObject.SetActive(true);

		//Save button
		saveButton.GetComponent<Image>().enabled = true;
		saveButton.GetComponent<Button>().enabled = true;
		saveButton.transform.GetChild(0).GetComponent<Text>().enabled = true;

		//Resume button
		resumeButton.GetComponent<Image>().enabled = true;
		resumeButton.GetComponent<Button>().enabled = true;
		resumeButton.transform.GetChild(0).GetComponent<Text>().enabled = true;


		resumeFromMenu.gameObject.SetActive(false);
		resumeFromGame.gameObject.SetActive(true);

		statusPanel.SetActive(true);
		banner.SetActive(true);
		rightPanel.SetActive(true);

		rc.enabled = true;
		CameraControls.ready = true;

		samplesContainer.SetActive(true);

		UIInitialised = true;
	}

	void ImportXML()
	{
		loadText.text = "Loading coordinates...";
		string kmlPath = directory + "/doc.kml";

		if (System.IO.File.Exists(kmlPath))
		{
			string kmlText = System.IO.File.ReadAllText(kmlPath);
			XmlDocument doc = new XmlDocument();
			// With no resolver, external entities or DTDs referenced by the KML are not fetched.
			doc.XmlResolver = null;
			doc.LoadXml(kmlText);

			XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(doc.NameTable);
			// Elements are looked up in the KML 2.1 namespace under the prefix earth.
			xmlnsManager.AddNamespace("earth", "http://earth.google.com/kml/2.1");


			XmlNode modelNode = doc.SelectSingleNode("//earth:Placemark", xmlnsManager);
			modelNode = modelNode.SelectSingleNode("//earth:Model", xmlnsManager);
			gps.altitudeMode = modelNode.SelectSingleNode("//earth:altitudeMode", xmlnsManager).InnerText;
			modelNode = modelNode.SelectSingleNode("//earth:Location", xmlnsManager);
			// KML writes numbers with a dot whatever the culture. A value that fails to parse sets
			// the field to 0.
			double.TryParse(modelNode.SelectSingleNode("//earth:longitude", xmlnsManager).InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out gps.longitude);
			double.TryParse(modelNode.SelectSingleNode("//earth:latitude", xmlnsManager).InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out gps.latitude);
			double.TryParse(modelNode.SelectSingleNode("//earth:altitude", xmlnsManager).InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out gps.altitude);
		}
	}

	Texture2D ImportTexture()
	{
		loadText.text = "Loading textures...";
		Texture2D tex = null;
		string texturePath = directory + "/model.jpg";

		if (System.IO.File.Exists(texturePath))
		{
			byte[] textureFileData = System.IO.File.ReadAllBytes(texturePath);
			// The 2x2 size is a placeholder; LoadImage resizes the texture to the decoded image.
			// Point filtering shows texels as hard-edged blocks with no blending.
			tex = new Texture2D(2, 2);
			tex.LoadImage(textureFileData); // the actual decompression work is done here
			tex.filterMode = FilterMode.Point;
		}

		// Returns null when model.jpg is absent.
		return tex;
	}

	public void ExtractZipFile(string archiveFilenameIn, string password,
							   string outFolder)
	{
		ZipFile zf = null;
		ZipConstants.DefaultCodePage = 0;

		try
		{
			FileStream fs = File.OpenRead(archiveFilenameIn);
			zf = new ZipFile(fs);
			// A null or empty password leaves the archive's password unset.
			if (!String.IsNullOrEmpty(password))
			{
				zf.Password = password; // AES encrypted entries are handled automatically
			}
			string basePath = Path.GetFullPath(String.IsNullOrEmpty(outFolder) ? "." : outFolder);
			// The trailing separator makes the prefix test exact. Without it, an entry resolving
			// to /out/site2/x would pass a check against /out/site.
			if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				basePath += Path.DirectorySeparatorChar;
			}
			foreach (ZipEntry zipEntry in zf)
			{
				if (!zipEntry.IsFile)
				{
					// Ignore directories
					continue;
				}
				String entryFileName = zipEntry.Name;

				String fullZipToPath = Path.GetFullPath(Path.Combine(basePath, entryFileName));
				// For example, under /out/site/ the entry ../x.dae resolves to /out/x.dae, which
				// lacks the prefix.
				if (!fullZipToPath.StartsWith(basePath, StringComparison.Ordinal))
				{
					// Skip entries that would be written outside the output folder
					continue;
				}

				byte[] buffer = new byte[4096];     // 4K is optimum
				Stream zipStream = zf.GetInputStream(zipEntry);

				string directoryName = Path.GetDirectoryName(fullZipToPath);
				// An entry can sit in a subfolder that has no directory entry of its own, so the
				// folder is created for each file.
				if (directoryName.Length > 0)
					Directory.CreateDirectory(directoryName);

				// Unzip file in buffered chunks. This is just as fast as unpacking
				// to a buffer the full size of the file, but does not waste memory.
				// The "using" will close the stream even if an exception occurs.
				using (FileStream streamWriter = File.Create(fullZipToPath))
				{
					StreamUtils.Copy(zipStream, streamWriter, buffer);
				}
			}
		}
		finally
		{
			// An exception from opening or copying still propagates once the archive is closed
			// here.
			if (zf != null)
			{
				zf.IsStreamOwner = true; // Makes close also shut the underlying stream
				zf.Close(); // Ensure we release resources
			}
		}

	}


	IEnumerator ImportModel(string url)
	{
		loadText.text = "Importing Model\n" + importPath + "\n(Should take a few seconds...)";
		// Reset so that a read producing nothing leaves no model to import.
		fileContentString = null;
		if (targetObject)
		{
			// Renderers are collected before Destroy, which Unity carries out at the end of the
			// frame. Their textures are assets that are not destroyed with the GameObject, so they
			// are destroyed separately.
			MeshRenderer[] mrenderers = targetObject.GetComponentsInChildren<MeshRenderer>();
			Destroy(targetObject);
			targetObject = null;
			AxisPointNorth.isImported = false;

			//Destroy the textures to save memory:
			foreach (MeshRenderer mr in mrenderers)
			{
				Destroy(mr.material.mainTexture);
			}
		}

		// Waits for the read to finish; the callback stores the file text.
		yield return StartCoroutine(FastDownload(url, (string fileContents) =>
		{
			fileContentString = fileContents;
		}));

		if (fileContentString != null)
		{
			// An empty file leaves no model, but the credits and partners buttons are still
			// restored below.
			if (fileContentString.Length > 0)
			{
				// Order matters. The texture must exist before PrepareModel applies it, and
				// ImportXML fills GPSCoords before PrepareModel adds the scale and offset.
				targetObject = ColladaImporter.Import(fileContentString, Quaternion.identity, Vector3.one, Vector3.zero, true, string.Empty);
				tex = ImportTexture();
				ImportXML();
				PrepareModel();
				AxisPointNorth.isImported = true;
			}
		}

		CreditsButton.gameObject.SetActive(true);
		PartnersButton.gameObject.SetActive(true);
		yield return null;
	}

	private IEnumerator FastDownload(string url, Action<string> result)
	{
		// Reads model.dae synchronously, then waits one frame before handing the text to the
		// callback.
		string s = System.IO.File.ReadAllText(url + "/model.dae");
		yield return null;
		result(s);
	}

	private IEnumerator DownloadFile(string url, Action<string> result)
	{
		string fileUrl = "file://" + url + "/model.dae";
		AddToLog("Retrieving " + fileUrl);

		www = new WWW(fileUrl);
		www.threadPriority = ThreadPriority.High;
		progress = www.progress;

		yield return www;

		// Checks if the request succeeded
		if (www.error != null)
		{
			AddToLog(www.error);
		}
		else
		{
			AddToLog("Retrieved " + www.bytesDownloaded + " bytes");
		}
		result(www.text);
	}


	// Display each message to a log panel
	private void AddToLog(string msg)
	{
		Debug.Log(msg);
	}


}
