/*
 * Collects PNG paths from added folders and single files, loads each one as a Texture2D through
 * the resource manager, and packs them into one texture of at most 1024x1024. It then writes a UV
 * JSON file, a generated enum and the packed PNG. AddFolder and AddFile only queue paths.
 * CollectPngFiles must run before PackAtlas for folder contents to be included, and running it
 * twice appends the same files again.
 */
namespace App
{
	using System.Collections.Generic;
	using System.IO;
	using Animation2;
	using ni.serialization;
	using ni.utils.generators;
	using ni.utils.str;
	using UnityEngine;

	public class AtlasBuilder
	{
		private List<string>	myFolders = new List<string>();
		private List<string>	myFiles = new List<string>();
		////////////////////////////////////////////////////////////////////////////////////////////////////

		public AtlasBuilder()
		{
		}

		public void AddFolder(string folder)
		{
			myFolders.Add(folder);
		}

		public void AddFile(string file)
		{
			myFiles.Add(file);
		}

		public void CollectPngFiles()
		{
			for (int i = 0; i < myFolders.Count; i++)
			{
				PathUtils.AppendFilesMatching(myFiles, myFolders[i], "*.png", SearchOption.AllDirectories);
			}
		}

		public void PackAtlas(string folder, string textureName)
		{
			string[]	names = new string[myFiles.Count];
			Texture2D[]	textures = new Texture2D[myFiles.Count];
			for (int i = 0; i < myFiles.Count; i++)
			{
				string fullName = myFiles[i];
				string shortName = PathUtils.GetDirectoryPath(fullName);
				// Cuts the first 24 characters, the length of "Assets/Resources/Common/", without
				// checking that they match, so every file must lie under that prefix. A shorter
				// directory throws.
				shortName = shortName.Substring("Assets/Resources/Common/".Length);
				string name = PathUtils.GetFileNameWithoutExtension(fullName);

				names[i] = name;
				textures[i] = GameContext.resourceManager.Load<Texture2D>(Str.create(shortName + "/" + name)).Asset();
			}

			var serializer = new JsonSerializer();
			var uvGroup = serializer.addArray("uv");

			var packedTexture = new Texture2D(1024, 1024);
			// Unity returns one rectangle per input texture in input order, in normalized UV
			// units, so names[i] pairs with rectangles[i]. The written x, y, w and h are fractions
			// of the atlas, not pixels.
			var rectangles = packedTexture.PackTextures(textures, 0, 1024);
			packedTexture.name = textureName;
			packedTexture.Apply();

			for (int i = 0; i < rectangles.Length; i++)
			{
				var rect = rectangles[i];

				var uv = uvGroup.addItem();
				uv.add("n", names[i]);
				uv.add("x", rect.x);
				uv.add("y", rect.y);
				uv.add("w", rect.size.x);
				uv.add("h", rect.size.y);
			}

			var writer1 = new TextFileWriter(folder + "/" + packedTexture.name + ".txt", System.Text.Encoding.UTF8);
			writer1.WriteAll(serializer.serializeWithoutIndent());

			EnumGenerator.generateEnum("AtlasEnum", "SandboxAtlasEnum", names);
			System.IO.Directory.Exists(folder);
			FileStream stream = new FileStream(folder + "/" + packedTexture.name + ".png", FileMode.Create);
			BinaryWriter writer = new BinaryWriter(stream);
			writer.Write(packedTexture.EncodeToPNG());
			writer.Close();

			stream.Close();
		}
	}
}
