/*
 * Builds a bank of sound cues from an XML file. Each Cue element names a sound asset, loaded
 * through the owner's content manager, and can set volume, polyphony and looping. Each cue gets as
 * many preallocated instances as its polyphony. Play starts the first instance not already
 * playing, and SetVolume changes all of them.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using System.IO;
using System.Globalization;
using System.Xml.Linq;

namespace TalneTix.GameFramework
{
    public class SoundBankComponent : FrameworkComponent, IDisposable
    {
        private Dictionary<string, SoundEffectInstance[]> m_CueMappings;
        private GameObject m_Owner;

        public SoundBankComponent(GameObject owner, string cueFilePath)
        {
            m_Owner = owner;
            m_CueMappings = new Dictionary<string, SoundEffectInstance[]>();

            XDocument document;
            using (var file = File.OpenText(cueFilePath))
            {
                document = XDocument.Load(file);
            }
            var cueRows = document.Descendants("Cue");
            foreach (var cueRow in cueRows)
            {
                string name = null;
                var element = cueRow.Element("Name");
                if (element != null) name = element.Value;

                string assetPath = null;
                element = cueRow.Element("AssetPath");
                if (element != null) assetPath = element.Value;

                // Missing elements default to full volume, one instance and no looping. Volume is
                // parsed with the invariant culture, so a decimal point is read the same on any
                // locale.
                float volume = 1.0f;
                element = cueRow.Element("Volume");
                if (element != null) volume = float.Parse(element.Value, CultureInfo.InvariantCulture.NumberFormat);
                // The clamp keeps volume strictly between 0 and 1, so 0 becomes 0.0000001 and 1.5
                // becomes 0.9999999.
                volume = MathHelper.Clamp(volume, 0.0000001f, 0.9999999f);

                var polyphony = 1;
                element = cueRow.Element("Polyphony");
                if (element != null) polyphony = int.Parse(element.Value);

                var isLooped = false;
                element = cueRow.Element("IsLooped");
                if (element != null) isLooped = bool.Parse(element.Value);


                var soundEffect = m_Owner.GetContentManager().Load<SoundEffect>(assetPath);
                // A repeated cue Name makes Add throw.
                m_CueMappings.Add(name, new SoundEffectInstance[polyphony]);
                for (var i = 0; i < polyphony; ++i)
                {
                    var instance = soundEffect.CreateInstance();
                    instance.Volume = volume;
                    instance.IsLooped = isLooped;

                    m_CueMappings[name][i] = instance;
                }
            }
        }

        public virtual void Dispose()
        {

        }

        public void Play(string cueName)
        {
            // When every instance is already playing, the call returns without playing anything,
            // so polyphony caps how many copies of a cue can sound at once.
            for (int i = 0; i < m_CueMappings[cueName].Length; ++i)
            {
                if (m_CueMappings[cueName][i].State != SoundState.Playing)
                {
                    m_CueMappings[cueName][i].Play();
                    return;
                }
            }
        }

        public void SetVolume(string cueName, float volume)
        {
            // Every polyphony instance of the cue takes the new volume.
            foreach (var instance in m_CueMappings[cueName])
                instance.Volume = volume;
        }
    }
}
