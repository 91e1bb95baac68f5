using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.Xna.Framework;
using TalneTix.GameFramework;

using System.Xml;
using System.Xml.Linq; //Requires ref: System.Xml
using System.Reflection;
using Microsoft.Xna.Framework.Graphics;

using System.Globalization;

namespace LudumDare
{
    public static class SceneLoader
    {
        public static void LoadScene(string partsPath, string partNamespace, GameObject sceneRoot)
        {
            //NOTE: This actually will dynamically instanciate all classes in a specified assemby from XML

            //Create a stream reader for the XML file on disc
            StreamReader s = File.OpenText(partsPath);

            //Create an XDocument manipulator to load our parts file
            XmlReaderSettings readerSettings = new XmlReaderSettings();
            readerSettings.DtdProcessing = DtdProcessing.Parse;
            // With no resolver, external DTDs and entities are never fetched from disk or the
            // network.
            readerSettings.XmlResolver = null;
            // The reader closes the stream when it is done, so no later exception leaves it open.
            readerSettings.CloseInput = true;
            XDocument doc;
            using (XmlReader reader = XmlReader.Create(s, readerSettings))
            {
                doc = XDocument.Load(reader);
            }

            PartSettings sett = new PartSettings("");

            //Query the XML file for each <Part> node in the document and itterate
            IEnumerable<XElement> itterator = doc.Descendants("Part");
            foreach (XElement part in itterator)
            {

                string name = part.Element("Name").Value; //Read the name of the note

                Matrix transMatrix = new Matrix();
                string transform = part.Element("Transform").Value;
                string[] transStrings = transform.Split(',');
                float[] transFloats = new float[transStrings.Length];
                for (int i = 0; i < transFloats.Length; i++)
                {
                    // Invariant culture keeps "1.5" parsing as one and a half even on locales that
                    // use a comma as the decimal separator, where it would clash with the list
                    // separator.
                    transFloats[i] = float.Parse(transStrings[i].Trim(),
                                                NumberFormatInfo.InvariantInfo);
                }

                // The transform needs at least 16 comma-separated values in row order. With fewer,
                // indexing throws, and any values past the 16th are ignored.
                transMatrix.M11 = transFloats[0];
                transMatrix.M12 = transFloats[1];
                transMatrix.M13 = transFloats[2];
                transMatrix.M14 = transFloats[3];
                transMatrix.M21 = transFloats[4];
                transMatrix.M22 = transFloats[5];
                transMatrix.M23 = transFloats[6];
                transMatrix.M24 = transFloats[7];
                transMatrix.M31 = transFloats[8];
                transMatrix.M32 = transFloats[9];
                transMatrix.M33 = transFloats[10];
                transMatrix.M34 = transFloats[11];
                transMatrix.M41 = transFloats[12];
                transMatrix.M42 = transFloats[13];
                transMatrix.M43 = transFloats[14];
                transMatrix.M44 = transFloats[15];

                Vector3 pos, scale;
                Quaternion quat;

                // XNA matrices are row-major with the translation in M41-M43, so Decompose returns
                // the rotation as a quaternion and splits off scale and position. A shear cannot
                // be represented in the result.
                transMatrix.Decompose(out scale, out quat, out pos); //Wow, that's all I have to do!

                sett.Parse(name);
                sett.Orientation = quat;
                sett.Position = pos;
                sett.Scale = scale;

                if (part.Element("Vertices") != null)
                {
                    // Descendants matches Vertex elements at any depth below the part. Each needs
                    // at least three coordinates.
                    IEnumerable<XElement> verticeXml = part.Descendants("Vertex");
                    List<Vector3> vertices = new List<Vector3>();

                    foreach (XElement vec in verticeXml)
                    {
                        string[] vertCoords = vec.Value.Split(',');
                        Vector3 temp = new Vector3();
                        temp.X = float.Parse(vertCoords[0].Trim(),
                            NumberFormatInfo.InvariantInfo);
                        temp.Y = float.Parse(vertCoords[1].Trim(),
                            NumberFormatInfo.InvariantInfo);
                        temp.Z = float.Parse(vertCoords[2].Trim(),
                            NumberFormatInfo.InvariantInfo);

                        vertices.Add(temp);
                    }

                    sett.Vertices = vertices.ToArray();
                }

                if (part.Element("Indices") != null)
                {                   
                    string[] indices = part.Element("Indices").Value.Split(',');
                    List<int> indexList = new List<int>();
                    foreach (string s1 in indices)
                    {
                        // Empty entries are dropped, so "0,1,2," gives three indices.
                        if (s1.Trim() != "")
                        {
                            indexList.Add(int.Parse(s1.Trim()));
                        }
                    }
                    sett.Indices = indexList.ToArray();
                }

                // Type.GetType with a plain namespace-qualified name looks only in the calling
                // assembly and mscorlib. A name that matches no type skips the part silently.
                Type type = Type.GetType(partNamespace + "." + sett.Name);//Get the type from the name

                if (type != null) //If valid type was found
                {
                    // The type must have a public (PartSettings, GameObject) constructor. The
                    // created object is not kept here.
                    ConstructorInfo ci = type.GetConstructor(new Type[] { typeof(PartSettings), typeof(GameObject) });
                    ci.Invoke(new object[] { sett, sceneRoot });
                }

            }

            // CloseInput has closed the stream already; closing it again does nothing.
            s.Close(); //Be sure to close while not under a using structure!
        }
    }
}
