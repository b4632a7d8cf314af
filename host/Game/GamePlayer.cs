// The player as its prefab places it at the origin (body, head and camera, hand, light, radio, breath, steps) and the input and layer singletons that its scripts look up.
using System.Collections.Generic;
using Belvatia;
using Belvatia.Input;
using Cinemachine;
using DunGen;
using UnityEngine;
using static GameHost.Scenes;

namespace GameHost
{
    /// <summary>
    /// Builds the input mapper, virtual gamepad and layer manager as scene objects, then the player
    /// hierarchy under a single root. Build adds the body components, places the head nodes, camera
    /// and hand, calls BuildLight and BuildRadio under the head, and finally wires the controller
    /// and step scripts. StepMaterial is also called by GameTiles to make the floor's step sounds.
    /// </summary>
    internal static class GamePlayer
    {
        internal static Player Build()
        {
            // These three singletons are made before the player, each on its own scene object, not
            // under the player root.
            var mapper = Add<InputAtlasMapper>("InputAtlasMapper");
            // The mapping list holds keyboard and mouse first, then gamepad.
            Set(mapper, "inputAtlasMappingDatas", new List<InputAtlasMappingData>
            {
                Asset<InputAtlasMappingData>("InputAtlas/KeyboardMouse.json"),
                Asset<InputAtlasMappingData>("InputAtlas/Gamepad.json"),
            });
            var pad = Add<VirtualGamepad>("VirtualGamepad");
            pad.helper = pad.gameObject.AddComponent<VirtualGamepadHelper>();
            Add<LayerManager>("LayerManager");

            // The solid mask (Default plus Obstacle) serves the controller's upper-obstacle check,
            // the step sound's floor detection and the light's dimming. The sight-blocking mask
            // matches GameActors.SightMask.
            LayerMask solid = LayerMask.GetMask("Default", LayerManager.kNameObstacle);
            LayerMask sightBlocking = LayerMask.GetMask(LayerManager.kNameObstacle, LayerManager.kNameSightObstacle);

            var player = Add<Player>("Player");
            var root = player.gameObject;
            var body = root.AddComponent<CharacterController>();
            body.height = 1.6f;
            body.radius = 0.3f;
            // The capsule is 1.6 m tall with a 0.3 m radius. Its centre at 0.8 puts its bottom on
            // the root's origin and its top at 1.6 m.
            body.center = new Vector3(0f, 0.8f, 0f);
            var controller = root.AddComponent<PlayerController>();
            var steps = root.AddComponent<StepManager>();
            var stepSound = root.AddComponent<StepSound>();
            player.inventory = root.AddComponent<Inventory>();
            player.visualProps = root.AddComponent<PlayerVisualProps>();
            player.currentRoom = root.AddComponent<CurrentRoom>();
            // CurrentRoom is paired with a DungenCharacter, the same way GameActors.AddCurrentRoom
            // pairs them.
            player.currentRoom.dungenCharacter = root.AddComponent<DungenCharacter>();

            // The head eases from 1.4 m (HeadHeightManager's start); the waist follows 0.8 m below it and carries the yaw, the head the pitch.
            var headBase = Node("HeadBasePoint", root.transform, new Vector3(0f, 1.4f, 0f));
            // The look-at target sits exactly on the head base point, 1.4 m up.
            player.lookAtIKTarget = Node("LookAtIKTarget", headBase, Vector3.zero);
            var waist = Node("WaistAnchor", root.transform, new Vector3(0f, 0.6f, 0f));
            // The head anchor is a child of the waist: 0.6 plus 0.8 puts it 1.4 m above the root,
            // the same height as the head base point.
            var head = Node("HeadAnchor", waist, new Vector3(0f, 0.8f, 0f));
            var virtualCamera = Add<CinemachineVirtualCamera>("VirtualCamera", head);
            // The field of view is copied once, at build time, from the new controller's fovNormal
            // value.
            virtualCamera.m_Lens.FieldOfView = controller.fovNormal;
            // The brain puts the camera where the live virtual camera is; here it rides under it.
            var camera = Add<Camera>("MainCamera", virtualCamera.transform);
            // The MainCamera tag is what lets Camera.main find this camera.
            camera.gameObject.tag = "MainCamera";
            camera.gameObject.AddComponent<CinemachineBrain>();
            player.virtualCamera = virtualCamera;

            var hand = Add<PlayerHand>("Hand", head);
            var reach = hand.gameObject.AddComponent<SphereCollider>();
            reach.isTrigger = true;
            reach.radius = 0.6f;
            // The sphere's 0.6 m centre offset equals its radius, so the hand reaches from the
            // head to 1.2 m in front of it.
            reach.center = new Vector3(0f, 0f, 0.6f);
            var handBody = hand.gameObject.AddComponent<Rigidbody>();
            // A trigger needs a Rigidbody on one side to raise events. Being kinematic and without
            // gravity, this one follows the head and is not moved by physics.
            handBody.isKinematic = true;
            handBody.useGravity = false;
            Set(hand, "cldr", reach);
            Set(hand, "audioSourceAtHand", hand.gameObject.AddComponent<AudioSource>());
            player.playerHand = hand;

            // BuildLight returns the PlayerLight and fills player.poweredLight through its out
            // parameter.
            player.playerLight = BuildLight(head, camera.transform, solid, sightBlocking, out player.poweredLight);
            player.radio = BuildRadio(head);
            // The light model sits 0.2 m left of the head, mirroring the radio model, which sits
            // 0.2 m right.
            player.visualProps.mobileLight = Node("MobileLightModel", head, new Vector3(-0.2f, -0.25f, 0.3f)).gameObject;
            player.visualProps.radio = player.radio.radioVisual.gameObject;

            var breath = Add<PlayerBreath>("Breath", head);
            Set(breath, "player", player);
            // The heartbeat source loops with its clip. The voice source starts empty, while the
            // breath clips are held in their own fields.
            breath.audioSourceHeartbeat = breath.gameObject.AddComponent<AudioSource>();
            breath.audioSourceHeartbeat.clip = Clip("Heartbeat", 1f);
            breath.audioSourceHeartbeat.loop = true;
            breath.audioSourceVoice = breath.gameObject.AddComponent<AudioSource>();
            breath.clipBreathStart = Clip("BreathStart", 0.8f);
            breath.clipBreathEnd = Clip("BreathEnd", 1.2f);
            player.playerBreath = breath;

            controller.player = player;
            controller.playerCamera = camera;
            controller.mainVirtualCamera = virtualCamera;
            controller.characterController = body;
            controller.stepManager = steps;
            // The turn curve maps its input to the same value, from 0 to 1.
            controller.turnCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            controller.layerDetectingUpperObstacle = solid;
            Set(controller, "playerHand", hand);
            Set(controller, "waistAnchor", waist);
            Set(controller, "headAnchor", head);
            Set(controller, "headBasePoint", headBase);
            Set(controller, "frontObstacleDetectionRayRoot", Node("FrontObstacleDetectionRayRoot", head, Vector3.zero));
            player.playerController = controller;

            Set(steps, "playerController", controller);
            Set(stepSound, "playerController", controller);
            Set(stepSound, "stepManager", steps);
            stepSound.detectingLayer = solid;

            int layer = LayerMask.NameToLayer(LayerManager.kNamePlayer);
            // The player layer is applied after every child exists, so the camera, hand, light,
            // radio and breath all get it. The sight masks above exclude this layer.
            foreach (var part in root.GetComponentsInChildren<Transform>(true)) part.gameObject.layer = layer;
            return player;
        }

        /// <summary>The flashlight: its Light, battery and switch sounds, the dimming near walls, and the PoweredLight that sees what it lights.</summary>
        static PlayerLight BuildLight(Transform head, Transform camera, LayerMask solid, LayerMask sightBlocking, out PoweredLight powered)
        {
            var light = Add<PlayerLight>("PlayerLight", head);
            var go = light.gameObject;
            light.battery = go.AddComponent<Battery>();
            // The flashlight is set to a range of 6.
            light.desiredRange = 6f;
            light.blurOffset = new Vector2(0.02f, 0.01f);
            Set(light, "audioSource", go.AddComponent<AudioSource>());
            Set(light, "clipSwitchOn", Clip("LightSwitchOn", 0.2f));
            Set(light, "clipSwitchOff", Clip("LightSwitchOff", 0.2f));

            var adjuster = go.AddComponent<LightIntensityAdjuster>();
            // The adjuster uses the Light found on the PlayerLight object and casts against the
            // solid mask from the camera's transform.
            Set(adjuster, "targetLight", go.GetComponent<Light>());
            Set(adjuster, "layerMask", solid);
            Set(adjuster, "cameraTransform", camera);

            var sight = go.AddComponent<SenseSight>();
            // The PoweredLight's sight distance is taken from the light's DesiredRange, so it sees
            // as far as the light is meant to reach.
            sight.sightDistance = light.DesiredRange;
            sight.layerMask = sightBlocking;
            powered = go.AddComponent<PoweredLight>();
            Set(powered, "sight", sight);
            return light;
        }

        /// <summary>The radio: battery, switch, noise and tone sources, and its model with the mode materials and the meter.</summary>
        static Radio BuildRadio(Transform head)
        {
            var radio = Add<Radio>("Radio", head);
            var go = radio.gameObject;
            radio.battery = go.AddComponent<Battery>();
            // The switch source has no clip. The three sources below each loop their own clip on
            // the same object.
            Set(radio, "audioSourceSwitch", go.AddComponent<AudioSource>());
            Set(radio, "audioSourceNoiseForEnemy", Source(go, "RadioNoiseEnemy"));
            Set(radio, "audioSourceNoiseForEscapee", Source(go, "RadioNoiseEscapee"));
            Set(radio, "audioSourceTone", Source(go, "RadioTone"));
            Set(radio, "clipSwitchOn", Clip("RadioSwitchOn", 0.2f));
            Set(radio, "clipSwitchOff", Clip("RadioSwitchOff", 0.2f));
            Set(radio, "clipToggleMode", Clip("RadioToggleMode", 0.2f));
            // Sampled with the squared distance: full tone at the target, none past 4 m.
            radio.toneVolumeCurve = AnimationCurve.Linear(0f, 1f, radio.hidingEscapeeDetectingDistance * radio.hidingEscapeeDetectingDistance, 0f);

            var model = Add<RadioVisual>("RadioModel", radio.transform);
            // The radio model sits 0.2 m right, 0.25 m down and 0.3 m forward of the head.
            model.transform.localPosition = new Vector3(0.2f, -0.25f, 0.3f);
            var renderer = model.gameObject.AddComponent<Renderer>();
            renderer.sharedMaterial = Mat("RadioOff");
            Set(model, "rndr", renderer);
            Set(model, "matOnModeEnemy", Mat("RadioOnEnemy"));
            Set(model, "matOnModeEscapee", Mat("RadioOnEscapee"));
            // matOff is the same instance the renderer starts with, so switching back to off
            // restores the starting material.
            Set(model, "matOff", renderer.sharedMaterial);
            radio.radioVisual = model;

            var meter = Add<RadioMeter>("RadioMeter", model.transform);
            var meterRenderer = meter.gameObject.AddComponent<Renderer>();
            meterRenderer.sharedMaterial = Mat("RadioMeter");
            Set(meter, "rndr", meterRenderer);
            Set(meter, "modelTransform", Node("Needle", meter.transform, Vector3.zero));
            // The anchors sit 3 cm to either side of the meter's origin, and the needle node sits
            // between them at the origin.
            Set(meter, "anchor0", Node("Anchor0", meter.transform, new Vector3(-0.03f, 0f, 0f)));
            Set(meter, "anchor1", Node("Anchor1", meter.transform, new Vector3(0.03f, 0f, 0f)));
            meter.offColor = Color.black;
            // The meter shows black when off, green when on and red on alert.
            meter.onColor = new Color(0.2f, 1f, 0.4f);
            meter.alertColor = Color.red;
            radio.radioMeter = meter;
            return radio;
        }

        /// <summary>A floor's step sounds for StepMaterialComponent.material; each list has several clips, as StepSound never picks the last one twice.</summary>
        internal static StepMaterial StepMaterial(string name)
        {
            var material = ScriptableObject.CreateInstance<StepMaterial>();
            // Names are derived from the argument; for example, Tatami gives StepMaterialTatami
            // with clips TatamiWalk1 to TatamiWalk3, TatamiRun1 to 3 and TatamiCrouch1 to 3.
            material.name = "StepMaterial" + name;
            material.walkStepSounds = Clips(name + "Walk");
            material.runStepSounds = Clips(name + "Run");
            material.crouchStepSounds = Clips(name + "Crouch");
            return material;
        }

        /// <summary>
        /// Each list holds exactly three clips, each made with the value 0.4.
        /// </summary>
        static List<AudioClip> Clips(string name) => new List<AudioClip> { Clip(name + "1", 0.4f), Clip(name + "2", 0.4f), Clip(name + "3", 0.4f) };

        /// <summary>
        /// Unlike GameActors.Source, this overload always loops and makes its clip from a name,
        /// with the value 4.
        /// </summary>
        static AudioSource Source(GameObject go, string loopClip)
        {
            var source = go.AddComponent<AudioSource>();
            source.clip = Clip(loopClip, 4f);
            source.loop = true;
            return source;
        }

        static Transform Node(string name, Transform parent, Vector3 localPosition)
        {
            var node = new GameObject(name).transform;
            // Passing false keeps the given local position relative to the parent.
            node.SetParent(parent, false);
            node.localPosition = localPosition;
            return node;
        }


        /// <summary>
        /// Each call makes a new Material named after the argument, so two calls with one name give
        /// two distinct instances.
        /// </summary>
        static Material Mat(string name) => new Material { name = name };
    }
}
