/*
 * Configures one vehicle from its VehicleInfo. SetupVehicleGfx attaches addon prefabs or paints
 * livery, decal and tyre textures, and SetupConfsets turns power, grip, handling and gear into
 * engine torque, tyre parameters and final drive on the child VehiclePhysics. Awake finds the
 * chassis and records its original texture and cubemap, and Init captures the physics baselines
 * that UpdateVehicleConfsets scales on each call, so Init must run before any stats are applied.
 * The addon handlers reload VehicleInfo from player prefs and refresh graphics, most of them stats
 * too; Update spins the reflection cubemap with speed, and OnDestroy restores the shared
 * materials.
 */
using UnityEngine;
using System.Collections;


public class VehicleSetupController : MonoBehaviour {

    public string vehicleId;
    public Classes.VehicleInfo vehicleInfo;
    /// <summary>
    /// Set by Init to the same object as vehicleInfo; the addon handlers reload it from player
    /// prefs, and only ChangeAddon points vehicleInfo at a duplicate instead.
    /// </summary>
    public Classes.VehicleInfo vehicleInfoOrig;
    public Texture decalMask;
    /// <summary>
    /// Decal placement on the livery in a 512-wide texture space; ApplyDecal scales it by the
    /// livery width divided by 512.
    /// </summary>
    public Rect decalDestRect;
    public Rect decalMaskRect;

    protected GameObject chassisRef;
    protected VehiclePhysics physics;
    protected Material[] materials;
    /// <summary>
    /// Accumulated cubemap rotation in degrees, advanced by Update from the vehicle's speed.
    /// </summary>
    protected float angle = 0.0f;
    protected float power;
    protected float strength;
    protected float grip;
    protected float handling;
    protected float gear;
    /// <summary>
    /// Levels 0 and 1 select a nitro consumption coefficient in SetupConfsets; any other level
    /// gives 0.
    /// </summary>
    protected int nitroLevel = 0;
    protected float nitroConsumeCoeff;
    /// <summary>
    /// Torque coefficient read from physics in Init; it is the baseline the power stat scales, so
    /// repeated updates don't compound.
    /// </summary>
    protected float torqueCoeffXml;
    protected VehicleSetupController.TyreSetup[] tyreSetups;
    protected DALTETEC.Racing.Differential[] differentials;
    /// <summary>
    /// Final drive of the active differential read in Init; the gear stat reduces it from this
    /// baseline on each update.
    /// </summary>
    protected float finalDriveOrig;
    protected bool initialized;
    protected VehicleController vehicleController;
    protected Shader shader;
    protected Shader shader2;
    protected Cubemap cubeMapOrig;
    protected Texture originalLiveryTexture;
    protected Material baseMat;
    protected Texture baseTexture;
    protected Texture decalTexture;
    protected Texture wheelsBaseTexture;
    protected Texture wheelsTexture;
    /// <summary>
    /// decalImage holds the livery with the decal at livery size, decalTmpImage the masked 256x256
    /// decal, and wheelsImage the wheel texture with the tyre; OnDestroy disposes each of them.
    /// </summary>
    protected DALTETEC.Core.Image decalImage;
    protected DALTETEC.Core.Image decalTmpImage;
    protected DALTETEC.Core.Image wheelsImage;
    /// <summary>
    /// Levels used by the last SetupVehicleGfx; Awake sets them to -1 so the first call always
    /// loads livery and decal.
    /// </summary>
    protected int lastDecalLevel;
    protected int lastLiveryLevel;
    protected Addon liveryAddon = null;
    protected Addon decalAddon = null;

    public float displacementAtRest = 0.25f;
    public Vector3 camPivotOffset = new Vector3(0f, 0.2f, 0.15f);
    public Vector3 camTargetOffset = new Vector3(0f, 0.2f, 0.15f);
    public float showroomCamDistance = 3.5f;

    public bool Initialized {
        get { return initialized; }
    }

    public float Grip {
        get{ return grip; }
        set{ grip = value; }
    }

    public float Power {
        get{ return power; }
        set{ power = value; }
    }

    public float Handling {
        get{ return handling; }
        set{ handling = value; }
    }

    public float Strength {
        get{ return strength; }
        set{ strength = value; }
    }

    public int NitroLevel {
        get{ return nitroLevel; }
        set{ nitroLevel = value; }
    }

    public float NitroConsumeCoeff {
        get{ return nitroConsumeCoeff; }
        set{ nitroConsumeCoeff = value; }
    }

    public float Gear {
        get{ return gear; }
        set{ gear = value; }
    }

    /// <summary>
    /// Reports whether go or any descendant has a MeshRenderer; recursion stops descending below a
    /// node that has one, since the answer is already true there.
    /// </summary>
    public static bool HasGfxToAttach(GameObject go) {
        bool hasRenderer = (go.GetComponent<MeshRenderer>() != null);
        if (go.transform.childCount > 0 && !hasRenderer) {
            for (int i = 0; i < go.transform.childCount; i++) {
                hasRenderer |= HasGfxToAttach(go.transform.GetChild(i).gameObject);
            }
        }
        return hasRenderer;
    }

    /// <summary>
    /// First child Addon with both the given type and value, or null; LoadAddon uses it to skip
    /// reloading an addon that is already attached.
    /// </summary>
    protected Addon GetExistentAddon(Classes.VehicleInfo.ConfsetType confsetType, int value) {
        Addon[] addons = gameObject.GetComponentsInChildren<Addon>();
        foreach (Addon addon in addons) {
            if (addon.type == confsetType && addon.value == value) {
                return addon;
            }
        }
        return null;
    }

    /// <summary>
    /// Destroys every child Addon of the given type immediately, so a replacement loaded in the
    /// same call never coexists with the old one.
    /// </summary>
    protected void UnloadAddon(Classes.VehicleInfo.ConfsetType confsetType) {
        Addon[] addons = gameObject.GetComponentsInChildren<Addon>();
        foreach (Addon addon in addons) {
            if (addon.type == confsetType) {
            	DestroyImmediate(addon.gameObject);
            }
        }
    }

    /// <summary>
    /// Paints the tyre addon onto the wheel texture. With no texture it puts the base wheel texture
    /// back on all four wheels; otherwise, at end of frame, it blits the base texture and then the
    /// tyre region into wheelsImage and assigns the result. Each wheel uses a MeshRenderer found in
    /// its children, or failing that the renderer on the wheel transform itself.
    /// </summary>
    IEnumerator ApplyTyre(Addon tyre) {
        if (null == tyre.texture) {
            wheelsTexture = null;
            for (var i = 0; i < 4; i++) {
                if (physics.GetWheelGraphics(i).GetComponentInChildren<MeshRenderer>() != null) {
                    physics.GetWheelGraphics(i).GetComponentInChildren<MeshRenderer>().material.mainTexture = wheelsBaseTexture;
                }
                else {
                    physics.GetWheelGraphics(i).renderer.material.mainTexture = wheelsBaseTexture;
                }
            }
            yield break;
        }
        
        // Resumes after the frame has rendered, before the blits run.
        yield return new WaitForEndOfFrame();

        // Two ops: the whole base wheel texture into wheelsImage, then tyre.srcRect of the tyre
        // texture placed at tyre.dstRect.
        wheelsImage.Blit(new[] { new DALTETEC.Core.BlitOp {
        	   source = wheelsBaseTexture,
        	   sourceRect = new Rect(0,0,wheelsBaseTexture.width,-wheelsBaseTexture.height),
        	   destRect = wheelsImage.rect,
                   }, 
                new DALTETEC.Core.BlitOp {
                   type = DALTETEC.Core.BlitOpType.Default,
                   source = tyre.texture,
                   sourceRect = tyre.srcRect,
                   destRect = tyre.dstRect
                   }
            						});
        						
        wheelsTexture = wheelsImage.texture;
        wheelsTexture.name = wheelsBaseTexture.name + "_tyre";
        for (var i = 0; i < 4; i++) {
            if (physics.GetWheelGraphics(i).GetComponentInChildren<MeshRenderer>() != null) {
                physics.GetWheelGraphics(i).GetComponentInChildren<MeshRenderer>().material.mainTexture = wheelsTexture;
            }
            else {
                physics.GetWheelGraphics(i).renderer.material.mainTexture = wheelsTexture;
            }
        }
    }

    /// <summary>
    /// Composes the decal over the current livery: the decal region and its mask go into a 256x256
    /// scratch image, which is then blitted onto a copy of baseTexture in decalImage and set as the
    /// chassis texture. A decal with no texture restores the plain livery. It depends on
    /// LoadAddon's livery branch having set baseTexture, decalImage and liveryAddon first.
    /// </summary>
    IEnumerator ApplyDecal(Addon decal) {
        if (null == decal.texture) {
            decalTexture = null;
            chassisRef.GetComponent<MeshRenderer>().materials[0].mainTexture = baseTexture;
            yield break;
        }

        yield return new WaitForEndOfFrame();

        // The scratch image is created once and reused for later decals.
        if (decalTmpImage == null) {
            decalTmpImage = new DALTETEC.Core.Image(256, 256);
        }

        decalTmpImage.Blit(new[] { new DALTETEC.Core.BlitOp {
        	   source = decal.texture,
        	   sourceRect = decal.srcRect,
        	   destRect = decalTmpImage.rect
                   }, new DALTETEC.Core.BlitOp {
                   type = DALTETEC.Core.BlitOpType.DecalBlit,
                   source = decalMask,
                   sourceRect = decalMaskRect,
                   destRect = decalTmpImage.rect
                   }
            						});	
						
        // Integer division: a 1024-wide livery gives 2, so a decalDestRect of (10, 20, 64, 32)
        // becomes (20, 40, 128, 64).
        int scaleMultiplier = liveryAddon.texture.width / 512;
        Rect decalDestRectAux = new Rect(decalDestRect.x*scaleMultiplier, 
        								 decalDestRect.y*scaleMultiplier, 
        								 decalDestRect.width*scaleMultiplier, 
        								 decalDestRect.height*scaleMultiplier);
        
        decalImage.Blit(new [] { new DALTETEC.Core.BlitOp {
        	   source = baseTexture,
        	   sourceRect = new Rect(0,0,baseTexture.width,-baseTexture.height),
        	   destRect = decalImage.rect
                   }, 
                new DALTETEC.Core.BlitOp {
                   type = DALTETEC.Core.BlitOpType.Default,
                   source = decalTmpImage.texture,
                   sourceRect = decalTmpImage.rect,
                   destRect = decalDestRectAux
                   }
            						});

        decalTexture = decalImage.texture;
        decalTexture.name = baseTexture.name + "_decal";
        chassisRef.GetComponent<MeshRenderer>().materials[0].mainTexture = decalTexture;
    }

    /// <summary>
    /// Registers each HotRodWheelGraphics in the wheel prefab with physics at its own index, then
    /// sizes wheelsImage to the first wheel's base texture so ApplyTyre can compose on it. The
    /// previous image is disposed before being replaced. Requires the prefab to have at least one
    /// wheel graphics component.
    /// </summary>
    protected void InitWheels(GameObject addonGo) {

        HotRodWheelGraphics[] wheelGraphics = addonGo.GetComponentsInChildren<HotRodWheelGraphics>();
        foreach (HotRodWheelGraphics graphics in wheelGraphics) {
            graphics.vehiclePhysics = physics;
            physics.SetWheelGraphics((int)graphics.index, graphics.transform);
        }
        
        if (wheelGraphics[0].GetComponentInChildren<MeshRenderer>() != null) {
            wheelsBaseTexture = wheelGraphics[0].GetComponentInChildren<MeshRenderer>().sharedMaterial.mainTexture;
        }
        else {
            wheelsBaseTexture = wheelGraphics[0].renderer.sharedMaterial.mainTexture;
        }
        
        if (wheelsImage != null) {
            wheelsImage.Dispose();
        }
        wheelsImage = new DALTETEC.Core.Image(wheelsBaseTexture.width, wheelsBaseTexture.height);
        wheelsImage.useMipMap = true;
        wheelsImage.texture.filterMode = FilterMode.Trilinear;
    }

    /// <summary>
    /// Attaches the described addon, or returns null for a null description. An addon of the same
    /// type and value already present is returned untouched; otherwise every addon of that type is
    /// removed and, if src is non-empty, the prefab at that Resources path is instantiated. An
    /// empty src leaves the slot empty and returns null.
    /// </summary>
    public Addon LoadAddon(Classes.AddonDescription addonDescription) {
        Addon addon = null;
        if (addonDescription != null) {
            addon = GetExistentAddon(addonDescription.confsetType, addonDescription.value);
            if (addon == null) {
                UnloadAddon(addonDescription.confsetType);
                if (addonDescription.src.Length > 0) {
                    GameObject go = Resources.Load(addonDescription.src, typeof(GameObject)) as GameObject;
                    GameObject newAddon = Instantiate(go) as GameObject;
                    addon = newAddon.GetComponent<Addon>();
                    
                    // Prefabs with renderers become attached geometry: wheels hang off the vehicle
                    // root and are registered with physics, everything else off the chassis, and
                    // then the description's local offset, rotation and scale apply.
                    if (HasGfxToAttach(addon.gameObject)) {
                        if (addonDescription.confsetType == Classes.VehicleInfo.ConfsetType.WHEELS) {
                            newAddon.transform.parent = this.gameObject.transform;
                            InitWheels(newAddon);
                        }
                        else {
                            newAddon.transform.parent = chassisRef.transform;
                        }
                        newAddon.transform.localPosition = addonDescription.offset;
                        newAddon.transform.localRotation = addonDescription.rotation;
                        newAddon.transform.localScale = addonDescription.scale;
                        
                        if (addonDescription.confsetType == Classes.VehicleInfo.ConfsetType.WHEELS) {
                            physics.ForceUpdateGraphics();
                        }
                    }
                    else {
                        // Prefabs without renderers only carry a texture: a livery replaces the
                        // chassis texture and recreates decalImage at its size with any old decal
                        // dropped, a decal or tyre starts its compose coroutine, and the instance
                        // is then destroyed.
                        if (addonDescription.confsetType == Classes.VehicleInfo.ConfsetType.LIVERY) {
                            chassisRef.GetComponent<MeshRenderer>().materials[0].mainTexture = addon.texture;
                            baseTexture = addon.texture;
                            // recrear decalImage
                            if (decalImage != null) {
                                decalImage.Dispose();
                            }
                            decalImage = new DALTETEC.Core.Image(baseTexture.width, baseTexture.height);
                            decalImage.useMipMap = true;
                            decalImage.texture.filterMode = FilterMode.Trilinear;
                            decalTexture = null;
                        }

                        if (addonDescription.confsetType == Classes.VehicleInfo.ConfsetType.DECAL) {
                            StartCoroutine(ApplyDecal(addon));
                        }

                        if (addonDescription.confsetType == Classes.VehicleInfo.ConfsetType.TYRES) {
                            StartCoroutine(ApplyTyre(addon));
                        }

                        Destroy(newAddon);

                    }
                }
            }
        }

        return addon;
    }

    /// <summary>
    /// Loads every addon slot from vehicleInfo's levels and then refreshes materials. Livery comes
    /// before decal because ApplyDecal draws onto the livery's texture, and both are reloaded
    /// whenever either level changed since the last call, e.g. livery going from 2 to 3 with the
    /// decal unchanged still reloads both.
    /// </summary>
    public void SetupVehicleGfx() {

        Classes.AddonDescription addonDescription = vehicleInfo.vehicleConfigurator.GetAddonDescription(Classes.VehicleInfo.ConfsetType.WINGS, vehicleInfo._wingsLevel);
        LoadAddon(addonDescription);

        addonDescription = vehicleInfo.vehicleConfigurator.GetAddonDescription(Classes.VehicleInfo.ConfsetType.ENGINE, vehicleInfo._engineLevel);
        LoadAddon(addonDescription);

        // The strength consumable, and tyres below, are only attached in scenes whose name begins
        // with "level".
        if (Application.loadedLevelName.StartsWith("level")) {
            addonDescription = vehicleInfo.vehicleConfigurator.GetAddonDescription(Classes.VehicleInfo.ConfsetType.STRENGTH_CONSUMABLE, vehicleInfo._strengthConsumableLevel);
            LoadAddon(addonDescription);
        }

        addonDescription = vehicleInfo.vehicleConfigurator.GetAddonDescription(Classes.VehicleInfo.ConfsetType.AIRSCOOP, vehicleInfo._airscoopLevel);
        LoadAddon(addonDescription);

        addonDescription = vehicleInfo.vehicleConfigurator.GetAddonDescription(Classes.VehicleInfo.ConfsetType.BUMPERS, vehicleInfo._bumpersLevel);
        LoadAddon(addonDescription);

        if (lastDecalLevel != vehicleInfo._decalLevel || lastLiveryLevel != vehicleInfo._liveryLevel) {
            //save load only if there is some changes
            addonDescription = vehicleInfo.vehicleConfigurator.GetAddonDescription(Classes.VehicleInfo.ConfsetType.LIVERY, vehicleInfo._liveryLevel);
            liveryAddon = LoadAddon(addonDescription);
            addonDescription = vehicleInfo.vehicleConfigurator.GetAddonDescription(Classes.VehicleInfo.ConfsetType.DECAL, vehicleInfo._decalLevel);
            decalAddon = LoadAddon(addonDescription);
        }

        addonDescription = vehicleInfo.vehicleConfigurator.GetAddonDescription(Classes.VehicleInfo.ConfsetType.WHEELS, vehicleInfo._wheelsLevel);
        LoadAddon(addonDescription);

        if (Application.loadedLevelName.StartsWith("level")) {
            addonDescription = vehicleInfo.vehicleConfigurator.GetAddonDescription(Classes.VehicleInfo.ConfsetType.TYRES, vehicleInfo._tyresLevel);
            LoadAddon(addonDescription);
        }

        // Stored after loading so the next call can compare against them.
        lastDecalLevel = vehicleInfo._decalLevel;
        lastLiveryLevel = vehicleInfo._liveryLevel;

        UpdateMaterials();
    }

    /// <summary>
    /// Captures the baselines from physics: the torque coefficient, each tyre's parameter arrays
    /// and the final drive of the active differential. differentials must be assigned before
    /// GetFinalDrive, which reads from it.
    /// </summary>
    private void Init() {
        torqueCoeffXml = physics.XmlTorqueCoeff;
        tyreSetups = new TyreSetup[4];
        tyreSetups[0] = new TyreSetup(physics.Tyres[0]);
        tyreSetups[1] = new TyreSetup(physics.Tyres[1]);
        tyreSetups[2] = new TyreSetup(physics.Tyres[2]);
        tyreSetups[3] = new TyreSetup(physics.Tyres[3]);
        finalDriveOrig = 1.0f;
        differentials = physics.Differentials;
        finalDriveOrig = GetFinalDrive();
        
        vehicleInfoOrig = vehicleInfo;
        
        vehicleInfoOrig.Trace();

        initialized = true;
    }

    /// <summary>
    /// Reads the final drive of the differential that drives the wheels: index 0 for front-wheel
    /// drive, 1 for rear-wheel drive, 2 for 4x4; any other traction returns 1.0.
    /// </summary>
    public float GetFinalDrive() {
        float finalDrive = 1.0f;
        switch (physics.Traction) {
            case VehicleUtils.Traction.FrontWheelDrive:
                finalDrive = differentials[0].FinalDrive;
                break;
            case VehicleUtils.Traction.RearWheelDrive:
                finalDrive = differentials[1].FinalDrive;
                break;
            case VehicleUtils.Traction.All4x4:
                finalDrive = differentials[2].FinalDrive;
                break;
        }
        return finalDrive;
    }

    /// <summary>
    /// Writes to the same differential index GetFinalDrive reads, so the two stay paired for every
    /// traction.
    /// </summary>
    private void SetFinalDrive(float finalDrive) {
        switch (physics.Traction) {
            case VehicleUtils.Traction.FrontWheelDrive:
                differentials[0].FinalDrive = finalDrive;
                break;
            case VehicleUtils.Traction.RearWheelDrive:
                differentials[1].FinalDrive = finalDrive;
                break;
            case VehicleUtils.Traction.All4x4:
                differentials[2].FinalDrive = finalDrive;
                break;
        }
    }

    /// <summary>
    /// Each Compute method passes straight to the matching VehicleInfo getter; SetupConfsets uses
    /// them for vehicles not under AI control.
    /// </summary>
    public float ComputePower(Classes.VehicleInfo vehicleInfo) {
        return vehicleInfo.GetPower();
    }

    public float ComputeStrength(Classes.VehicleInfo vehicleInfo) {
        return vehicleInfo.GetStrength();
    }

    public float ComputeGrip(Classes.VehicleInfo vehicleInfo) {
        return vehicleInfo.GetGrip();
    }

    public float ComputeHandling(Classes.VehicleInfo vehicleInfo) {
        return vehicleInfo.GetHandling();
    }

    public float ComputeGear(Classes.VehicleInfo vehicleInfo) {
        return vehicleInfo.GetGear();
    }

    /// <summary>
    /// Fills the stat fields and applies them to physics. The first call fetches vehicleInfo from
    /// the showroom and runs Init. With the cheat flag set on Gameplay, the current stats are
    /// reapplied as they stand. Otherwise AI vehicles take the base values directly and others the
    /// computed ones, and ConfsetsSetted is broadcast after applying them so receivers see the new
    /// stats.
    /// </summary>
    public void SetupConfsets() {
        if (!initialized) {
            GameCore gameCore = GameCore.Instance;
            vehicleInfo = gameCore.showRoom.GetVehicleInfo(vehicleId);
            Init();
        }

        if (Gameplay.Instance != null && Gameplay.Instance.cheatRestartInsteadOfReward) {
            //send message to infoCar
            gameObject.BroadcastMessage("ConfsetsSetted",SendMessageOptions.DontRequireReceiver);
            UpdateVehicleConfsets();
            return;
        }

        // nitroLevel 0 gives 0.875, 1 gives 0.75, and any other level keeps 0.
        nitroConsumeCoeff = 0.0f;
        switch (nitroLevel) {
            case 0: nitroConsumeCoeff = 0.875f;  break;
            case 1: nitroConsumeCoeff = 0.750f;  break;
        }
        
        if (vehicleController.isAiControlled) {
            power = vehicleInfo.powerBase; //ai no usa attrs del addon, usa directamente el level. podemos jugar con powerbase y fijarlo en el showroom y usar la misma regla para todas
            strength = vehicleInfo.strengthBase;
            grip = vehicleInfo.gripBase;
            handling = vehicleInfo.handlingBase;
            gear = vehicleInfo.gearBase;
        }
        else {
            power = ComputePower(vehicleInfo);
            strength = ComputeStrength(vehicleInfo);
            grip = ComputeGrip(vehicleInfo);
            handling = ComputeHandling(vehicleInfo);
            gear = ComputeGear(vehicleInfo);
        }
        
        UpdateVehicleConfsets();
        
        gameObject.BroadcastMessage("ConfsetsSetted",SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Rebuilds the physics settings from the Init baselines on each call: torque, tyre curves for
    /// wheels 0 and 1 from tyreSetups[0] and for wheels 2 and 3 from tyreSetups[2], and final
    /// drive.
    /// </summary>
    public void UpdateVehicleConfsets() {

        // POWER
        physics.XmlTorqueCoeff = torqueCoeffXml * 0.45f + torqueCoeffXml * 0.55f * power;

        // The torque coefficient set above is 45% of the baseline plus 55% scaled by power: power
        // 0 gives 0.45x, 0.5 gives 0.725x and 1 the full baseline; the curve is refreshed only
        // after setting it.
        physics.RefreshEngineTorqueCurve();


        // GRIP/HANDLING
        float[] lateralParams, longitudinalParams, alignParams;

        // LATERAL
        lateralParams = new float[15];
        lateralParams[0] = tyreSetups[0].lateralParamsXml[0];
        lateralParams[1] = tyreSetups[0].lateralParamsXml[1];
        // Handling raises lateral entry 2 by 1500 per unit, e.g. handling 0.4 adds 600; every
        // other entry copies the baseline.
        lateralParams[2] = tyreSetups[0].lateralParamsXml[2] + handling * 1500.0f;
        lateralParams[3] = tyreSetups[0].lateralParamsXml[3];
        lateralParams[4] = tyreSetups[0].lateralParamsXml[4];
        lateralParams[5] = tyreSetups[0].lateralParamsXml[5];
        lateralParams[6] = tyreSetups[0].lateralParamsXml[6];
        lateralParams[7] = tyreSetups[0].lateralParamsXml[7];
        lateralParams[8] = tyreSetups[0].lateralParamsXml[8];
        lateralParams[9] = tyreSetups[0].lateralParamsXml[9];
        lateralParams[10] = tyreSetups[0].lateralParamsXml[10];
        lateralParams[11] = tyreSetups[0].lateralParamsXml[11];
        lateralParams[12] = tyreSetups[0].lateralParamsXml[12];
        lateralParams[13] = tyreSetups[0].lateralParamsXml[13];
        lateralParams[14] = tyreSetups[0].lateralParamsXml[14];

        float[] lateralParamsF = new float[15];
        lateralParamsF[0] = tyreSetups[2].lateralParamsXml[0];
        lateralParamsF[1] = tyreSetups[2].lateralParamsXml[1];
        lateralParamsF[2] = tyreSetups[2].lateralParamsXml[2] + handling * 1500.0f;
        lateralParamsF[3] = tyreSetups[2].lateralParamsXml[3];
        lateralParamsF[4] = tyreSetups[2].lateralParamsXml[4];
        lateralParamsF[5] = tyreSetups[2].lateralParamsXml[5];
        lateralParamsF[6] = tyreSetups[2].lateralParamsXml[6];
        lateralParamsF[7] = tyreSetups[2].lateralParamsXml[7];
        lateralParamsF[8] = tyreSetups[2].lateralParamsXml[8];
        lateralParamsF[9] = tyreSetups[2].lateralParamsXml[9];
        lateralParamsF[10] = tyreSetups[2].lateralParamsXml[10];
        lateralParamsF[11] = tyreSetups[2].lateralParamsXml[11];
        lateralParamsF[12] = tyreSetups[2].lateralParamsXml[12];
        lateralParamsF[13] = tyreSetups[2].lateralParamsXml[13];
        lateralParamsF[14] = tyreSetups[2].lateralParamsXml[14];


        // LONGITUDINAL
        longitudinalParams = new float[18];
        longitudinalParams[0] = tyreSetups[0].longitudinalParamsXml[0];
        longitudinalParams[1] = tyreSetups[0].longitudinalParamsXml[1];
        // Grip lowers longitudinal entry 2 by 700 per unit below 1: grip 1 leaves it unchanged,
        // grip 0.5 subtracts 350.
        longitudinalParams[2] = tyreSetups[0].longitudinalParamsXml[2] - (1.0f-grip) * 700.0f;
        longitudinalParams[3] = tyreSetups[0].longitudinalParamsXml[3];
        longitudinalParams[4] = tyreSetups[0].longitudinalParamsXml[4];
        longitudinalParams[5] = tyreSetups[0].longitudinalParamsXml[5];
        longitudinalParams[6] = tyreSetups[0].longitudinalParamsXml[6];
        longitudinalParams[7] = tyreSetups[0].longitudinalParamsXml[7];
        longitudinalParams[8] = tyreSetups[0].longitudinalParamsXml[8];
        longitudinalParams[9] = tyreSetups[0].longitudinalParamsXml[9];
        longitudinalParams[10] = tyreSetups[0].longitudinalParamsXml[10];
        longitudinalParams[11] = tyreSetups[0].longitudinalParamsXml[11];
        longitudinalParams[12] = tyreSetups[0].longitudinalParamsXml[12];

        float[] longitudinalParamsF = new float[18];
        longitudinalParamsF[0] = tyreSetups[2].longitudinalParamsXml[0];
        longitudinalParamsF[1] = tyreSetups[2].longitudinalParamsXml[1];
        longitudinalParamsF[2] = tyreSetups[2].longitudinalParamsXml[2] - (1.0f-grip) * 700.0f;
        longitudinalParamsF[3] = tyreSetups[2].longitudinalParamsXml[3];
        longitudinalParamsF[4] = tyreSetups[2].longitudinalParamsXml[4];
        longitudinalParamsF[5] = tyreSetups[2].longitudinalParamsXml[5];
        longitudinalParamsF[6] = tyreSetups[2].longitudinalParamsXml[6];
        longitudinalParamsF[7] = tyreSetups[2].longitudinalParamsXml[7];
        longitudinalParamsF[8] = tyreSetups[2].longitudinalParamsXml[8];
        longitudinalParamsF[9] = tyreSetups[2].longitudinalParamsXml[9];
        longitudinalParamsF[10] = tyreSetups[2].longitudinalParamsXml[10];
        longitudinalParamsF[11] = tyreSetups[2].longitudinalParamsXml[11];
        longitudinalParamsF[12] = tyreSetups[2].longitudinalParamsXml[12];


        // ALIGN
        alignParams = tyreSetups[0].alignParamsXml;

        float[] alignParamsF = tyreSetups[2].alignParamsXml;


        // Wheels 0 and 1 share one set of arrays, wheels 2 and 3 the other.
        physics.RefreshTyreParams(0, longitudinalParams, lateralParams, alignParams);
        physics.RefreshTyreParams(1, longitudinalParams, lateralParams, alignParams);
        physics.RefreshTyreParams(2, longitudinalParamsF, lateralParamsF, alignParamsF);
        physics.RefreshTyreParams(3, longitudinalParamsF, lateralParamsF, alignParamsF);
        // Gear cuts final drive by up to a quarter: a baseline of 4.0 with gear 1 gives 3.0, while
        // gear 0 keeps 4.0.
        SetFinalDrive(finalDriveOrig - finalDriveOrig * 0.25f * gear);
    }

    /// <summary>
    /// Collects, without duplicates, every shared material on child renderers that uses either of
    /// the two reflective shaders. For unlocked vehicles it gives them the scene's cubemap and,
    /// where the texture name matches, the chassis texture. The cubemap is chosen by scene name
    /// prefix; an unmatched scene leaves it null and the materials untouched. The collected array
    /// is what Update and OnDestroy walk.
    /// </summary>
    private void UpdateMaterials() {
        // Shaders are looked up once; Awake clears shader so the lookup runs on the first call.
        if (shader == null) {
            shader = Shader.Find("Mobile/Reflective/Bumped Specular (1 Directional Light)");
            shader2 = Shader.Find("Mobile/Reflective/Bumped Specular (1 Directional Light, Separate Gloss Map)");
        }

        System.Collections.Generic.List<Material> materialsAux = new System.Collections.Generic.List<Material>();
        MeshRenderer[] meshRenderers = gameObject.GetComponentsInChildren<MeshRenderer>();

        foreach (MeshRenderer mr in meshRenderers) {
            for (int i = mr.sharedMaterials.Length - 1; i >= 0; i--) {
                Material mat = mr.sharedMaterials[i];
                if (mat.shader == shader || mat.shader == shader2) {
                    if (materialsAux.IndexOf(mat) < 0) {
                        materialsAux.Add(mat);
                    }
                }
            }
        }

        materials = materialsAux.ToArray();

        Texture baseTexture = chassisRef.GetComponent<MeshRenderer>().material.mainTexture;

        Cubemap cubeMap = null;
        if (Application.loadedLevelName.StartsWith("garage")) {
            cubeMap = GarageController.Instance.garageEnv;
        }
        else if (Application.loadedLevelName.StartsWith("showroom")) {
            cubeMap = ShowroomController.Instance.showroomEnv;
        }
        else if (Application.loadedLevelName.StartsWith("hot_rod")) {
            cubeMap = StartPageController.Instance.startPageEnv;
        }
        else if (Application.loadedLevelName.StartsWith("level")) {
            cubeMap = Gameplay.Instance.carEnv;
        }

        if (vehicleInfo != null && !vehicleInfo.locked && cubeMap != null) {
            foreach (Material material in materials) {
                material.SetTexture("_Cube", cubeMap);

                if (null == material.mainTexture || material.mainTexture.name == null) {
                    continue;
                }
                // Only materials whose main texture name contains "ivery" get the chassis texture,
                // so they follow the current livery or decal.
                if (material.mainTexture.name.Contains("ivery")) {
                    material.mainTexture = baseTexture;
                }
            }
        }
    }

    /// <summary>
    /// Resets the change trackers, finds physics and, when GameCore's showroom exists, the vehicle
    /// info, then searches direct children for one named veh_chassis. From its first material it
    /// records the base texture and, for unlocked vehicles, the original cubemap that OnDestroy
    /// restores. The cubeMapOrig check keeps a cubemap already recorded.
    /// </summary>
    void Awake() {

        lastDecalLevel = -1;
        lastLiveryLevel = -1;
        liveryAddon = null;
        decalAddon = null;

        physics = gameObject.GetComponentInChildren<VehiclePhysics>();
        if (GameCore.Instance != null && GameCore.Instance.showRoom != null) {
            vehicleInfo = GameCore.Instance.showRoom.GetVehicleInfo(vehicleId);
        }
        shader = null;

        int cntChildren = gameObject.transform.GetChildCount();
        for (int i = 0; i < cntChildren; i++) {
            Transform t = gameObject.transform.GetChild(i);
            if (t.name.Equals("veh_chassis")) {
                chassisRef = t.gameObject;
                if (cubeMapOrig == null) {
                    MeshRenderer mr = chassisRef.GetComponent<MeshRenderer>();
                    baseMat = mr.materials[0];
                    baseTexture = baseMat.mainTexture;
                    originalLiveryTexture = baseTexture;
                    if (vehicleInfo != null && !vehicleInfo.locked) {
                        cubeMapOrig = baseMat.GetTexture("_Cube") as Cubemap;
                    }
                }
                break;
            }
        }

        // VehicleController is taken from the same object that holds VehiclePhysics.
        vehicleController = GetComponentInChildren<VehiclePhysics>().gameObject.GetComponent<VehicleController>();
    }

    /// <summary>
    /// Runs before the first Update, so materials is filled when Update iterates it.
    /// </summary>
    void Start() {
        UpdateMaterials();
    }

    void Update() {
        
        // AngleAxis takes degrees: speed 10 over a 0.02 s step adds 0.2 degrees, and the rotation
        // about the x axis goes into each material's _CubeMatrix.
        angle += (physics.CurrentSpeed * 1.0f) * TimeManager.Instance.MasterSource.DeltaTime;
        
        foreach (Material material in materials) {
            material.SetMatrix("_CubeMatrix", Matrix4x4.TRS(Vector3.zero, Quaternion.AngleAxis(angle, Vector3.right), Vector3.one));
        }
    }

    /// <summary>
    /// Disposes the three composed images, then, for unlocked vehicles with collected materials,
    /// puts the original cubemap and livery texture back on the shared materials and on the chassis
    /// base material, so changes made on shared materials don't outlive this vehicle.
    /// </summary>
    void OnDestroy() {

        if (decalImage != null) {
            decalImage.Dispose();
        }

        if (decalTmpImage != null) {
            decalTmpImage.Dispose();
        }

        if (wheelsImage != null) {
            wheelsImage.Dispose();
        }

        if (vehicleInfo != null && vehicleInfo.locked) {
            return;
        }

        if (materials == null) {
            return;
        }

        foreach (Material material in materials) {
            material.SetTexture("_Cube", cubeMapOrig);
            if (null == material.mainTexture || material.mainTexture.name == null) {
                continue;
            }
            if (material.mainTexture.name.Contains("ivery")) {
                material.mainTexture = originalLiveryTexture;
            }
        }

        baseMat.mainTexture = originalLiveryTexture;
    }

    /// <summary>
    /// Stats are applied first and AI strength is replaced by the enemy's afterwards, so
    /// SetupConfsets doesn't overwrite it.
    /// </summary>
    public void OnInitRace() {
        SetupConfsets();
        if (vehicleController.isAiControlled) {
            strength = GameCore.Instance.Enemy.strength;
        }
    }

    /// <summary>
    /// Previews an addon by equipping it on a duplicate of the saved info, so vehicleInfoOrig and
    /// the prefs keep the saved setup, then refreshes graphics and stats.
    /// </summary>
    public void ChangeAddon(GameCore.AddonMsg changeAddonMsg) {
        vehicleInfoOrig.LoadPlayerPrefs();
        vehicleInfo = vehicleInfoOrig.Duplicate();
        vehicleInfo.EquipAddon(changeAddonMsg.confsetType, changeAddonMsg.value); //equip temporal sin guardar en prefs
        SetupVehicleGfx();
        SetupConfsets();
        // esto es para verlo en el showroom, que recibe mensajes del GameCore.OnMessageAddonMsg
    }

    /// <summary>
    /// Equips on the saved info and writes it back to prefs; a nitro addon also updates NitroLevel
    /// so SetupConfsets picks the matching coefficient.
    /// </summary>
    public void EquipAddon(GameCore.AddonMsg equipAddonMsg) {
        vehicleInfoOrig.LoadPlayerPrefs();
        vehicleInfoOrig.EquipAddon(equipAddonMsg.confsetType, equipAddonMsg.value); //equip permanente, guardado en prefs
        vehicleInfo = vehicleInfoOrig;
        vehicleInfo.SavePlayerPrefs();

        if (equipAddonMsg.confsetType == Classes.VehicleInfo.ConfsetType.NITRO) {
            NitroLevel = vehicleInfo._nitroLevel;
        }
        
        SetupVehicleGfx();
        SetupConfsets();
    }

    /// <summary>
    /// Saves only the energy value; graphics and stats are not refreshed.
    /// </summary>
    public void FixCar(int _energy) {
        vehicleInfoOrig.LoadPlayerPrefs();
        vehicleInfo = vehicleInfoOrig;
        vehicleInfo._energy = _energy;
        vehicleInfo.SaveEnergyPlayerPrefs(); //guardamos la energia recuperada tambien
    }

    /// <summary>
    /// Addons with a delivery time go through the description's delayed purchase, and others become
    /// owned and equipped at once. Nitro, tyres and strength consumables also add one unit and save
    /// that count; then the full info is saved and graphics and stats are refreshed.
    /// </summary>
    public void BuyAddon(GameCore.AddonMsg buyAddonMsg) {
        vehicleInfoOrig.LoadPlayerPrefs();
        vehicleInfo = vehicleInfoOrig;
            
        Classes.AddonDescription addonDescription = vehicleInfo.vehicleConfigurator.GetAddonDescription(buyAddonMsg.confsetType, buyAddonMsg.value);
        if (addonDescription.deliveryTime > 0) {
            addonDescription.BuyAddonWithDeliveryTime();
        }
        else {
            vehicleInfo.SetAddonOwned(buyAddonMsg.confsetType, buyAddonMsg.value);
            vehicleInfo.EquipAddon(buyAddonMsg.confsetType, buyAddonMsg.value);
        }

        if (buyAddonMsg.confsetType == Classes.VehicleInfo.ConfsetType.NITRO) {
            vehicleInfo.BuyConsumableNitro(1);
            vehicleInfo.SaveConsumableNitroPlayerPrefs();
        }
        else if (buyAddonMsg.confsetType == Classes.VehicleInfo.ConfsetType.TYRES) {
            vehicleInfo.BuyConsumableTyres(1);
            vehicleInfo.SaveConsumableTyresPlayerPrefs();
        }
        else if (buyAddonMsg.confsetType == Classes.VehicleInfo.ConfsetType.STRENGTH_CONSUMABLE) {
            vehicleInfo.BuyConsumableStrength(1);
            vehicleInfo.SaveConsumableStrengthPlayerPrefs();
        }
        vehicleInfo.SavePlayerPrefs(); //guardamos el pago obviamente
        SetupVehicleGfx();
        SetupConfsets();
    }

    /// <summary>
    /// Reloads the saved setup and refreshes graphics only; stats stay as last applied.
    /// </summary>
    public void ResetPreview() {
        vehicleInfoOrig.LoadPlayerPrefs();
        vehicleInfo = vehicleInfoOrig; //esto restaura el preview al guardado en prefs, cuando uno apreto "PREVIEW -> RESET"
        SetupVehicleGfx();
    }

    /// <summary>
    /// Same reload as ResetPreview, refreshing graphics only.
    /// </summary>
    public void RestoreAddons() {
        vehicleInfoOrig.LoadPlayerPrefs();
        vehicleInfo = vehicleInfoOrig;
        SetupVehicleGfx();
    }

    public void OnFixedShowEnded() {
        SetupVehicleGfx();
    }
    
    /// <summary>
    /// Holds one tyre's parameter arrays as read in Init; UpdateVehicleConfsets builds new arrays
    /// from them on each call.
    /// </summary>
    public class TyreSetup {
        public float[] longitudinalParamsXml;
        public float[] lateralParamsXml;
        public float[] alignParamsXml;

        public TyreSetup(DALTETEC.Racing.Tyre tyre) {
            longitudinalParamsXml = tyre.longitudinalParams;
            lateralParamsXml = tyre.lateralParams;
            alignParamsXml = tyre.alignParams;
        }
    }
}
