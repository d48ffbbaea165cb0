/*
 * Builds the set of worlds from a configuration source, skipping any whose feature license is off
 * or whose permission fails a read-access check. Each accepted world's class is loaded from its
 * assembly and registered once with the dependency injection container under a generated id. It is
 * then resolved, initialized with its config element and stored by world name. After each world,
 * an event reports its number and title and pending window messages are processed, so a splash
 * screen can repaint between worlds.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;

using Caltavex.Utils;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Licensing;
using Caltavex.Utils.DependencyInjection;

using Caltavex.Common;
using Caltavex.Common.Login;


namespace Caltavex.UI.Common.Utils.Platform.Worlds
{
    public class WorldsManager
    {
        // --------------------------------------------------------------------
        #region Event
        public delegate void WorldCreatedHandler(int worldNum, string worldName);
        public event WorldCreatedHandler WorldCreated;
        #endregion   // Event
        // --------------------------------------------------------------------

        // --------------------------------------------------------------------
        #region Constructors
        public WorldsManager(IWorldsConfigurationSource configSource)
        {
            // The source is required up front, since GetWorlds reads it on every call.
            ArgumentGuard.NotNull(configSource);
            _configSource = configSource;
        }
        #endregion   // Constructor
        // --------------------------------------------------------------------

        #region Public methods
        public Dictionary<string, IWorld> GetWorlds(ILicensingInfo licensingInfo)
        {
            return _BuildWorlds(_configSource.GetWorldsConfig(), licensingInfo);
        }
        #endregion

        #region Private methods
        private Dictionary<string, IWorld> _BuildWorlds(IList<WorldConfig> worldsConfig, ILicensingInfo licensingInfo)
        {
            Dictionary<string, IWorld> worlds = new Dictionary<string, IWorld>();

            int worldNum = 0;
            bool accept;

            foreach (WorldConfig worldConfig in worldsConfig)
            {
                // A FeatureLicense of 0 skips the license check; any other number is passed as a
                // string to the licensing info.
                accept = true;
                //Check if the world is licensed
                if ((worldConfig.FeatureLicense != 0) && (!licensingInfo.IsFeatureEnabled(worldConfig.FeatureLicense.ToString())))
                {
                    accept = false;
                }
                //Check the permissions
                if (!string.IsNullOrEmpty(worldConfig.Permission))
                {
                    // The validator is fetched from the container only when a permission is
                    // configured.
                    AccessRightsValidator rightsvalidator = DIUtils.GetComponent<AccessRightsValidator>("AccessRightsValidator");
                    if (!rightsvalidator.Validate(worldConfig.Permission, AccessRights.Rights.Read, false))
                    {
                        accept = false;
                    }
                }
                if (accept)
                {
                    // worldNum counts accepted worlds only, so ids stay consecutive: if the first
                    // config is rejected and the next two pass, they become World0 and World1.
                    string worldId = "World" + worldNum;

                    //Add component to DI mechanism only once (the code is called only once anyway, here for security)
                    if (!(DIUtils.HasCompenent(worldId)))
                    {
                        // The path is the assembly location joined with the assembly name plus
                        // .dll; a load failure of any kind is rethrown as a configuration error
                        // naming that path.
                        string assemblyFullname = Path.Combine(worldConfig.AssemblyLocation, worldConfig.AssemblyName) + ".dll";
                        Assembly a;
                        try
                        {
                            a = Assembly.LoadFrom(assemblyFullname);
                        }
                        catch
                        {
                            throw new SOperationAbortedException(Errors.GeneralConfiguration, "Could not load the assembly {0}", new object[] { assemblyFullname });
                        }

                        Type type = a.GetType(worldConfig.ClassName);

                        DIUtils.AddComponent(type, worldId, ComponentLifestyle.Transient);
                    }

                    //Get the instance of the type
                    IWorld world = DIUtils.GetComponent<IWorld>(worldId);
                    if (world != null)
                    {
                        world.Initialize(worldConfig.InitElement);
                        // Dictionary.Add throws ArgumentException if two worlds report the same
                        // WorldName.
                        worlds.Add(world.WorldName, world);
                    }
                    else
                    {
                        throw new SOperationAbortedException(Errors.GeneralConfiguration, "Could not load the world {0}", new object[] { worldConfig.ClassName });
                    }

                    //Raise event, in order to update the splash screen's message
                    if (WorldCreated != null)
                        WorldCreated.Invoke(worldNum, world.Title);
                    // DoEvents processes queued messages on the calling thread so the event's
                    // handlers can repaint before the next world loads.
                    System.Windows.Forms.Application.DoEvents();

                    worldNum++;
                }
            }
            return worlds;
        }
        #endregion   // Private methods
        // --------------------------------------------------------------------
        #region Fields
        IWorldsConfigurationSource _configSource;
        #endregion   // Fields
        // --------------------------------------------------------------------
    }
}
