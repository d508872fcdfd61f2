/*
 * Turns the prefabs in a mod asset bundle into deactivated, game-ready instances.
 * LoadSkyRogueAssetBundle picks assets by their ".aero.prefab" or ".weapon.prefab" suffix, passes
 * each one to LoadAeroCustomPrefab or LoadWeaponCustomPrefab, adds the results to a
 * ModPackContents and registers every produced object through ModLoader.AddResourcePrefab. Each
 * loader instantiates the prefab, keeps its name, calls ModLoader.AddCustomComponent for pairs of
 * custom and game component types, routes audio to the game's mixer group and deactivates the
 * instance. Weapons load their bullet prefabs through LoadBulletCustomPrefab, which recurses down
 * bullets that carry their own Weapon.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace SkyRogueModTool
{
    public class SkyRogueModLoader
    {
        /// <summary>
        /// Maps a lowercased template name to the name loaded under "Aeroplane/". Keys must stay
        /// lowercase, because GetAlias lowercases its input before the lookup.
        /// </summary>
        public static readonly Dictionary<string, string> templateNameAliases = new Dictionary<string, string>()
        {
            { "aeroplane_rogue", "aeroplane_aerowing" },
            { "aeroplane_zulu", "aeroplane_zoke" },
        };

        /// <summary>
        /// Always returns a ModPackContents, even for a null bundle or when nothing loads, so
        /// callers get empty lists rather than null.
        /// </summary>
        public static ModPackContents LoadSkyRogueAssetBundle(AssetBundle bundle)
        {
            ModPackContents mod = new ModPackContents();
            // Set when any aero or weapon loads, and used only for the empty-bundle log at the
            // end.
            bool loadedPrefab = false;

            if (bundle == null)
            {
                Debug.LogError("'bundle' was null, didn't try to load any assets");
                return mod;
            }

            //Load a list of all aero and weapon prefab names
            string[] assetNames = bundle.GetAllAssetNames();

            // EndsWith compares case-sensitively, so only names with these exact lowercase
            // suffixes are picked up. Any other asset is ignored.
            foreach (string name in assetNames)
            {
                if (name.EndsWith(".aero.prefab"))
                {
                    GameObject customPrefab = bundle.LoadAsset(name) as GameObject;
                    GameObject aero = LoadAeroCustomPrefab(customPrefab);
                    if (aero != null)
                    {
                        mod.aeros.Add(aero);
                        // Only successful loads are stored and registered. A null result adds
                        // nothing.
                        ModLoader.AddResourcePrefab(aero);
                        loadedPrefab = true;
                        Debug.Log("Loaded custom aero: " + aero.name);
                    }
                }
                if (name.EndsWith(".weapon.prefab"))
                {
                    GameObject customPrefab = bundle.LoadAsset(name) as GameObject;
                    List<GameObject> objects = LoadWeaponCustomPrefab(customPrefab);
                    // LoadWeaponCustomPrefab returns an empty list when the instance has no
                    // Weapon, so that case is skipped here.
                    if (objects != null && objects.Count > 0)
                    {
                        // The first entry is the weapon instance and the rest are its bullet
                        // chain. Every entry is registered, but only the weapon goes into
                        // mod.weapons.
                        GameObject weapon = objects[0];
                        mod.weapons.Add(weapon);
                        for (int i = 0; i < objects.Count; i++)
                        {
                            ModLoader.AddResourcePrefab(objects[i]);
                        }
                        loadedPrefab = true;
                        Debug.Log("Loaded custom weapon: " + weapon.name);
                    }
                }
            }

            // Logged when no aero or weapon came out of the bundle, including a bundle whose
            // assets all had other suffixes.
            if (!loadedPrefab)
            {
                Debug.Log("Asset bundle was empty :(  " + bundle.name);
            }

            return mod;
        }

        /// <summary>
        /// Returns the "real" name of a template based on what the game expects to load.
        /// Used for changing the name of the default model.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string GetAlias(string name)
        {
            // The lookup ignores case, but an unmatched name comes back with its original casing.
            // For example, "Aeroplane_Zulu" gives "aeroplane_zoke", while "MyPlane" stays
            // "MyPlane".
            string lower = name.ToLower();
            if(templateNameAliases.ContainsKey(lower))
            {
                return templateNameAliases[lower];
            }
            return name;
        }

        public static GameObject LoadAeroCustomPrefab(GameObject customPrefab)
        {
            // Used only to log how long the load took.
            DateTime timeStart = DateTime.Now;

            //Instantiate custom prefab and deactivate it when it is loaded
            GameObject instObj = GameObject.Instantiate(customPrefab, Vector3.zero, Quaternion.identity);
            // Instantiate appends "(Clone)" to the name. Restoring the prefab's name keeps the
            // registered object named like the asset.
            instObj.name = customPrefab.name;

            //Add custom components
            ModLoader.AddCustomComponent<CustomAirfoil, Airfoil>(instObj, true);
            ModLoader.AddCustomComponent<CustomFighter, Fighter>(instObj, true);
            ModLoader.AddCustomComponent<CustomDestroyable, Destroyable>(instObj, true);
            ModLoader.AddCustomComponent<CustomSwingWing, SwingWing>(instObj, false);
            ModLoader.AddCustomComponent<CustomAeroUpgrader, AeroUpgrader>(instObj, false);
            ModLoader.AddCustomComponent<CustomPropeller, Propeller>(instObj, false);
            // Propellers are handled twice: once on the root and once across the children.
            ModLoader.AddCustomComponentsInChildren<CustomPropeller, Propeller>(instObj, true);

            //Set up custom template
            CustomAeroTemplate customTemplate = instObj.GetComponent<CustomAeroTemplate>();
            // Without a CustomAeroTemplate, or when the template prefab is not found, the aero
            // keeps only its own components.
            if (customTemplate != null)
            {
                // The alias lets a mod name an older template. For example, "aeroplane_rogue"
                // loads "Aeroplane/aeroplane_aerowing".
                string templateName = GetAlias(customTemplate.templateName);
                GameObject template = GameResources.Load("Aeroplane/" + templateName, ".prefab") as GameObject;

                if (template != null)
                {
                    ModLoader.LoadTemplate(instObj, template);
                }
            }

            //Other stuff
            Fighter fighter = instObj.GetComponent<Fighter>();
            if (fighter != null)
            {
                // Death effects come from GameSettings.Instance, so that instance must exist
                // before any aero loads.
                fighter.deathFX = GameSettings.Instance.defaultDeathFX;
            }
            Destroyable destroyable = instObj.GetComponent<Destroyable>();
            if (destroyable != null)
            {
                destroyable.boom = GameSettings.Instance.defaultDeathFX.boomPrefab;
            }

            //Add weapon spawn
            WeaponSpawner spawner = instObj.AddComponent<WeaponSpawner>();
            // Five groups in a fixed order: primary, secondary, weapongroup_3, weapongroup_4,
            // special. Transform.Find searches direct children by name, so a child that is missing
            // or nested deeper leaves that group's root null.
            spawner.weaponGroups = new WeaponGroupData[5];
            spawner.weaponGroups[0] = new WeaponGroupData();
            spawner.weaponGroups[1] = new WeaponGroupData();
            spawner.weaponGroups[2] = new WeaponGroupData();
            spawner.weaponGroups[3] = new WeaponGroupData();
            spawner.weaponGroups[4] = new WeaponGroupData();
            spawner.weaponGroups[0].root = instObj.transform.Find("primary");
            spawner.weaponGroups[1].root = instObj.transform.Find("secondary");
            spawner.weaponGroups[2].root = instObj.transform.Find("weapongroup_3");
            spawner.weaponGroups[3].root = instObj.transform.Find("weapongroup_4");
            spawner.weaponGroups[4].root = instObj.transform.Find("special");

            // Runs while the instance is still active, so the child search in SetupSound reaches
            // every active child.
            SetupSound(instObj);

            //build LockOn
            LockOn lockOn = instObj.AddComponent<LockOn>();

            TimeSpan time = DateTime.Now - timeStart;
            Debug.Log("Successfully loaded aero: " + instObj.gameObject.name + " time elapsed (ms): " + time.TotalMilliseconds);
            /*Remove this if you want it to appear in the scene right away and not on death*/
            instObj.SetActive(false);

            // The instance is returned inactive and serves as a source object rather than a live
            // aircraft.
            return instObj;
        }

        /// <summary>
        /// Returns a list of the custom prefab and all its dependencies. The first object in the list is the parent.
        /// </summary>
        public static List<GameObject> LoadCustomPrefabAndDependencies(GameObject customPrefab)
        {
            List<GameObject> objects = new List<GameObject>();

            return objects;
        }

        /// <summary>
        /// Returns an empty list on failure. On success the weapon instance comes first, followed
        /// by its bullet chain.
        /// </summary>
        public static List<GameObject> LoadWeaponCustomPrefab(GameObject customPrefab)
        {
            Debug.Log("Custom weapon: " + customPrefab.name);
            DateTime timeStart = DateTime.Now;
            //Instantiate custom prefab and deactivate it when it is loaded
            GameObject instObj = GameObject.Instantiate(customPrefab, Vector3.zero, Quaternion.identity);
            instObj.name = customPrefab.name;

            //Add custom components
            ModLoader.AddCustomComponent<CustomAircraftItem, AircraftItem>(instObj, true);
            ModLoader.AddCustomComponent<CustomWeapon, Weapon>(instObj, true);

            // The upgrader and MIRV pairs use false, while the item and weapon pairs above use
            // true.
            ModLoader.AddCustomComponent<CustomWeaponUpgrader, WeaponUpgrader>(instObj, false);
            ModLoader.AddCustomComponent<CustomMIRVSpawner, MIRVSpawner>(instObj, false);

            Weapon weapon = instObj.GetComponent<Weapon>();
            // The bullet prefab is read from the CustomWeapon, and the loaded bullet instance is
            // then assigned to the game-side Weapon.
            CustomWeapon customWeapon = instObj.GetComponent<CustomWeapon>();

            List<GameObject> objects = new List<GameObject>();

            if (weapon != null)
            {
                //Load custom bullet and port data
                List<GameObject> bulletObjects = LoadBulletCustomPrefab(customWeapon.bulletPrefab);
                // If the bullet chain yields nothing, the Weapon keeps the bulletPrefab it already
                // had.
                if (bulletObjects.Count > 0)
                {
                    weapon.bulletPrefab = bulletObjects[0];
                }

                TimeSpan time = DateTime.Now - timeStart;
                Debug.Log("Successfully loaded weapon: " + instObj.gameObject.name + " time elapsed (ms): " + time.TotalMilliseconds);

                /*Remove this if you want it to appear in the scene right away and not on use*/
                instObj.SetActive(false);
                // The weapon must be added first, because LoadSkyRogueAssetBundle treats
                // objects[0] as the weapon.
                objects.Add(instObj);
                objects.AddRange(bulletObjects);
            }
            else
            {
                // The error goes both to the log and through Prompt.Print, and the empty list
                // makes the bundle loader skip this asset.
                Debug.LogError("Couldn't load custom weapon: " + instObj.name);
                Prompt.Print("Couldn't load custom weapon: " + instObj.name, string.Empty, null, false);
            }

            return objects;
        }

        /// <summary>
        /// Points the root's AudioSource and the children's sources at the game's sound mixer
        /// group. GetComponentsInChildren also returns the root's own components, and without
        /// includeInactive it skips sources on inactive children.
        /// </summary>
        public static void SetupSound(GameObject objWithAudioSource)
        {
            AudioSource source = objWithAudioSource.GetComponent<AudioSource>();
            if(source != null)
            {
                source.outputAudioMixerGroup = GameSettings.Instance.soundMixerGroup;
            }
            //Get all child objs with audiosources
            foreach (AudioSource sc in objWithAudioSource.GetComponentsInChildren<AudioSource>())
            {
                sc.outputAudioMixerGroup = GameSettings.Instance.soundMixerGroup;
            }
        }

        public static List<GameObject> LoadBulletCustomPrefab(GameObject customPrefab)
        {
            List<GameObject> objects = new List<GameObject>();
            // A null prefab adds nothing, so the caller's bulletPrefab stays as it was.
            if (customPrefab == null)
            {
                Debug.LogError("Tried to load null bullet prefab!");
                return objects;
            }

            //Instantiate custom prefab
            GameObject instObj = GameObject.Instantiate(customPrefab, Vector3.zero, Quaternion.identity);
            //Name it the same as the original prefab
            instObj.name = customPrefab.name;

            //Add custom components
            ModLoader.AddCustomComponent<CustomBullet, Bullet>(instObj, true);
            ModLoader.AddCustomComponent<CustomBulletAOE, BulletAOE>(instObj, false);
            ModLoader.AddCustomComponent<CustomGuidedMissile, GuidedMissile>(instObj, false);
            ModLoader.AddCustomComponent<CustomMIRVSpawner, MIRVSpawner>(instObj, false);
            // A bullet may carry its own Weapon to spawn further bullets, which are loaded below.
            ModLoader.AddCustomComponent<CustomWeapon, Weapon>(instObj, false);

            SetupSound(instObj);

            //Remove this if you want it to appear in the scene right away and not on death
            instObj.SetActive(false);
            objects.Add(instObj);

            //Load child bullets
            Weapon weapon = instObj.GetComponent<Weapon>();
            if (weapon != null)
            {
                //If it spawns a child of itself, don't make an infinite loop
                if (weapon.bulletPrefab == customPrefab)
                {
                    // A bullet whose Weapon names this same prefab is pointed at this instance,
                    // instead of being loaded again.
                    weapon.bulletPrefab = instObj;
                }
                else
                {
                    // The child chain loads recursively and is appended after this bullet, so the
                    // list runs from the outermost bullet in. For example, missile → MIRV →
                    // fragment gives [missile, MIRV, fragment].
                    List<GameObject> childObjects = LoadBulletCustomPrefab(weapon.bulletPrefab);
                    if (childObjects.Count > 0)
                    {
                        weapon.bulletPrefab = childObjects[0];
                    }
                    objects.AddRange(childObjects);
                }
            }

            return objects;
        }
    }
}
