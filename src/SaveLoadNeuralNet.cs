/*
 * Saves a NeuralNet as XML into Resources/ai and loads it back as a TextAsset of the same name,
 * returning null with an error log when no such asset is found.
 */
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using UnityEngine;

public class SaveLoadNeuralNet {

	public static void SaveNet(NeuralNet neuralNet, string neuralNetName)
	{
		string path = Application.dataPath + "/Resources/ai/"+neuralNetName+".txt";

		XmlSerializer serializer = new XmlSerializer(typeof(NeuralNet));
		Stream stream = System.IO.File.Open(path, FileMode.Create);
		serializer.Serialize(stream, neuralNet);
		stream.Close();
		
		Debug.Log("Saved net: "+neuralNetName);
	}
	
	public static NeuralNet LoadNet(string neuralNetName)
	{
		// Resources.Load takes a path under a Resources folder without the extension, so this
		// drops the ".txt" that SaveNet appends.
		string path = "ai/"+neuralNetName;

		TextAsset asset = (TextAsset)Resources.Load(path, typeof(TextAsset));
		if (asset == null)
		{
			Debug.LogError("Failed to load net: "+neuralNetName);
			return null;
		}

		var stringReader = new StringReader(asset.text);
		XmlReaderSettings readerSettings = new XmlReaderSettings();
		// DTDs are ignored and no resolver is set, so no external entities are fetched while
		// parsing the asset text.
		readerSettings.DtdProcessing = DtdProcessing.Ignore;
		readerSettings.XmlResolver = null;
		XmlReader xmlReader = XmlReader.Create(stringReader, readerSettings);

		XmlSerializer serializer = new XmlSerializer(typeof(NeuralNet));
		NeuralNet neuralNet = serializer.Deserialize(xmlReader) as NeuralNet;
		
		Debug.Log("Loaded net: "+neuralNetName);
		
		return neuralNet;
	}
}
