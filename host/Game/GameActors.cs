// The actors as the editor's prefabs hold them (enemy with its three skins, escapee, floor nail, outlet, nailed figure) and the scene's NailedFigureManager and SightStealingSystem.
using System.Collections.Generic;
using Belvatia.Localization;
using Cinemachine;
using DunGen;
using RootMotion.FinalIK;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Playables;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.VFX;
using static GameHost.Scenes;

namespace GameHost
{
    /// <summary>
    /// Builds the enemy, escapee, nail and outlet prefabs and the nailed-figure and sight-stealing
    /// scene objects, one static builder each. Build calls every builder once and gathers the
    /// results into an Actors record. The helpers at the end of the class supply what several
    /// builders share: child objects, audio sources, ears, the sight mask and the layer pass.
    /// </summary>
    internal static class GameActors
    {
        internal static Actors Build()
        {
            // The initializer runs the builders in field order. The three enemy skins are built
            // inside BuildEnemy, so they already exist when the record is returned.
            return new Actors
            {
                enemyPrefab = BuildEnemy(),
                escapeePrefab = BuildEscapee(),
                nailPrefab = BuildNail(),
                outletPrefab = BuildOutlet(),
                nailedFigureManager = BuildNailedFigureManager(),
                sightStealingSystem = BuildSightStealingSystem(),
            };
        }

        /// <summary>The enemy: its state machine, agent, ear, voices, steps and effects; the skin (sight, animator, IK, kill camera) is spawned under Body by EnemyFormManager.</summary>
        static Enemy BuildEnemy()
        {
            var enemy = Prefab<Enemy>("Enemy");
            var go = enemy.gameObject;
            // With a stopping distance of 0.2 the agent treats a destination within 0.2 m as
            // reached, instead of closing the last few centimetres.
            var agent = go.AddComponent<NavMeshAgent>();
            agent.stoppingDistance = 0.2f;
            enemy.agentHelper = go.AddComponent<NavMeshAgentHelper>();
            enemy.currentRoom = AddCurrentRoom(go);
            enemy.behaviour = go.AddComponent<EnemyBehaviorStatemachine>();
            var animatorController = go.AddComponent<EnemyAnimatorController>();
            var body = go.AddComponent<EnemyBodyController>();
            var killing = go.AddComponent<EnemyKillingEffect>();
            enemy.enemyFormManager = go.AddComponent<EnemyFormManager>();
            // The behaviour, body controller, killing effect and form manager reach each other
            // only through these Set calls. A component added above without its matching Set keeps
            // an empty reference.
            Set(enemy.behaviour, "enemy", enemy);
            Set(enemy.behaviour, "killingEffect", killing);
            Set(body, "enemyBehavior", enemy.behaviour);
            Set(body, "animatorController", animatorController);
            // The kill light hangs under the enemy root, not under a skin, so the same light
            // serves whichever skin is spawned.
            Set(killing, "lightOnCamera", Add<Light>("KillLight", enemy.transform));

            var form = enemy.enemyFormManager;
            // Body is a new empty child and stays empty in the prefab. The skin prefabs below are
            // only referenced and are not parented under it.
            Set(form, "rootOfEnemy", Child("Body", enemy.transform).transform);
            Set(form, "enemy", enemy);
            Set(form, "enemyBodyController", body);
            Set(form, "enemyAnimatorController", animatorController);
            Set(form, "enemyKillingEffect", killing);
            // Each call builds a separate prefab, so the enemy holds three skin prefabs, named
            // EnemySkinA, EnemySkinB and EnemySkinC.
            Set(form, "prefabEnemySkinA", BuildEnemySkin("A"));
            Set(form, "prefabEnemySkinB", BuildEnemySkin("B"));
            Set(form, "prefabEnemySkinC", BuildEnemySkin("C"));

            // The ear sits 0.8 m above the enemy's origin with a 0.5 m trigger radius. It hears
            // the player's walking steps, running steps and breath; the escapee's ear lists
            // nailing instead of breath.
            enemy.ear = AddEar(enemy.transform, new Vector3(0f, 0.8f, 0f), 0.5f,
                DetectableSound.SoundType.PlayerStepWalk, DetectableSound.SoundType.PlayerStepRun, DetectableSound.SoundType.PlayerBreath);

            enemy.voice = Add<EnemyVoice>("Voice", enemy.transform);
            // The direct voice does not loop and starts with no clip; its approach and search
            // clips go to their own fields.
            Set(enemy.voice, "audioSource", Source(enemy.voice.gameObject, null, false));
            Set(enemy.voice, "clipApproach", Clip("EnemyVoiceApproach", 3f));
            Set(enemy.voice, "clipSearch", Clip("EnemyVoiceSearch", 3f));

            enemy.voiceViaRadio = Add<EnemyVoiceViaRadio>("VoiceViaRadio", enemy.transform);
            // The radio voice loops but also starts with no clip; the patrol clip is kept apart in
            // clipPatrolVoice.
            Set(enemy.voiceViaRadio, "audioSource", Source(enemy.voiceViaRadio.gameObject, null, true));
            Set(enemy.voiceViaRadio, "clipPatrolVoice", Clip("EnemyVoicePatrol", 8f));

            var steps = go.AddComponent<EnemyStepManager>();
            var stepSound = go.AddComponent<EnemyStepSound>();
            Set(stepSound, "stepManager", steps);
            // The step source sits on its own Steps child, starts with the EnemyStep clip and does
            // not loop.
            Set(stepSound, "audioSource", Source(Child("Steps", enemy.transform), Clip("EnemyStep", 0.4f), false));

            var visual = go.AddComponent<EnemyVisualEffect>();
            Set(visual, "visualEffect", Add<VisualEffect>("VisualEffect", enemy.transform));

            // SetLayer runs last so that it reaches every child made above: Body, KillLight, Ear,
            // Voice, VoiceViaRadio, Steps and VisualEffect. Anything added after this line keeps
            // its default layer.
            SetLayer(go, "Enemy");
            return enemy;
        }

        /// <summary>One form of the enemy: animator and look-at IK on the model, the sight at the head, the kill camera facing the head, the dummy sight of EnemyView.</summary>
        static EnemySkin BuildEnemySkin(string form)
        {
            var skin = Prefab<EnemySkin>("EnemySkin" + form);
            skin.animator = skin.gameObject.AddComponent<Animator>();
            skin.lookAtIK = skin.gameObject.AddComponent<LookAtIK>();
            // Look-at IK is switched off in the prefab; only the component is added here.
            skin.lookAtIK.enabled = false;
            skin.sight = Add<SenseSight>("Head", skin.transform);
            // The sight is placed at head height, 1.5 m up and 0.1 m forward. The dummy sight root
            // gets the same offset, so both look from one point.
            skin.sight.transform.localPosition = new Vector3(0f, 1.5f, 0.1f);
            skin.sight.layerMask = SightMask();
            // The kill camera sits 0.6 m forward at head height and is turned 180 degrees about Y.
            // It therefore looks back at the Head sight, which is 0.5 m behind it on Z.
            skin.virtualCameraForKilling = Add<CinemachineVirtualCamera>("KillCamera", skin.transform);
            skin.virtualCameraForKilling.transform.localPosition = new Vector3(0f, 1.5f, 0.6f);
            skin.virtualCameraForKilling.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);

            var view = skin.gameObject.AddComponent<EnemyView>();
            view.rootOfDummySight = Child("DummySight", skin.transform);
            view.virtualCameraTransform = Add<CinemachineVirtualCamera>("DummySightCamera", view.rootOfDummySight.transform).transform;
            // The camera's parent is the DummySight child, so this line moves the dummy sight
            // root, not the camera, to the head offset.
            view.virtualCameraTransform.parent.localPosition = new Vector3(0f, 1.5f, 0.1f);
            // The curve rises linearly from 0 at time 0 to 0.05 at time 1. For example, sampling
            // at 0.5 gives 0.025.
            view.deltaYCurve = AnimationCurve.Linear(0f, 0f, 1f, 0.05f);

            // The whole skin, including Head, KillCamera and DummySight, goes onto the Enemy
            // layer.
            SetLayer(skin.gameObject, "Enemy");
            return skin;
        }

        /// <summary>The escaped figure that a HidableEscapeeHolder spawns: it flees on the NavMesh, sees and hears the player, and is caught by Interact with a nail.</summary>
        static Escapee BuildEscapee()
        {
            // The escapee is built on the object that Engine.Prefab returns, and every component
            // below is added to that object.
            var go = Engine.Prefab(new GameObject("Escapee"));
            var collider = go.AddComponent<BoxCollider>();
            // As a trigger, the box is reached by interaction but does not block movement. With
            // centre 0.3 and height 0.6 it spans from the floor to 0.6 m, with a 0.4 m square
            // footprint.
            collider.isTrigger = true;
            collider.center = new Vector3(0f, 0.3f, 0f);
            collider.size = new Vector3(0.4f, 0.6f, 0.4f);
            var intr = go.AddComponent<Interactable>();
            var agent = go.AddComponent<NavMeshAgent>();
            agent.speed = 2.5f;
            // An angular speed of 720 degrees per second lets the agent turn fully around in half
            // a second. Its 2.5 speed is the pace it flees at.
            agent.angularSpeed = 720f;
            var escapee = go.AddComponent<Escapee>();
            escapee.agentHelper = go.AddComponent<NavMeshAgentHelper>();
            escapee.currentRoom = AddCurrentRoom(go);
            escapee.behaviour = go.AddComponent<EscapeeBehaviour>();
            var animatorController = go.AddComponent<EscapeeAnimatorController>();
            // The Animator sits on a Model child, not on the root that carries the agent.
            Set(animatorController, "animator", Add<Animator>("Model", go.transform));
            Set(escapee.behaviour, "escapee", escapee);
            Set(escapee.behaviour, "animatorController", animatorController);
            Set(escapee, "intr", intr);
            // Each prompt string is made on its own child under the escapee, in group game, with
            // the keys catch and no-nail.
            Set(escapee, "stringCatch", Localized("StringCatch", go.transform, "game", "catch"));
            Set(escapee, "stringNoNail", Localized("StringNoNail", go.transform, "game", "no-nail"));

            escapee.sight = Add<SenseSight>("Eye", go.transform);
            escapee.sight.transform.localPosition = new Vector3(0f, 0.4f, 0.1f);
            // Walls and sight obstacles block this sight the same way they block the enemy skins'
            // sight.
            escapee.sight.layerMask = SightMask();
            // The ear is 0.3 m up with a 0.3 m radius, smaller than the enemy's ear. It also
            // reacts to the sound of an escapee being nailed.
            escapee.ear = AddEar(go.transform, new Vector3(0f, 0.3f, 0f), 0.3f,
                DetectableSound.SoundType.PlayerStepWalk, DetectableSound.SoundType.PlayerStepRun, DetectableSound.SoundType.NailingEscapee);

            var voice = Add<EscapeeVoice>("Voice", go.transform);
            Set(voice, "behaviour", escapee.behaviour);
            // The voice loops from the start with the EscapeeVoice clip. It is handed the
            // behaviour, so it can follow the escapee's state.
            Set(voice, "audioSource", Source(voice.gameObject, Clip("EscapeeVoice", 4f), true));

            // The whole hierarchy goes onto the Interactable layer, including Eye, Ear, Voice and
            // Model.
            SetLayer(go, "Interactable");
            return escapee;
        }

        /// <summary>A nail dropped on the floor: Interact puts it into the Inventory.</summary>
        static PickableItemBase BuildNail()
        {
            var go = Engine.Prefab(new GameObject("Nail"));
            var collider = go.AddComponent<BoxCollider>();
            collider.isTrigger = true;
            collider.center = new Vector3(0f, 0.05f, 0f);
            // The trigger box is 0.2 m wide and 0.1 m tall. Its centre at 0.05 puts its bottom on
            // the prefab's origin, so the nail sits on the floor.
            collider.size = new Vector3(0.2f, 0.1f, 0.2f);
            var nail = go.AddComponent<PickableItemBase>();
            Set(nail, "intr", go.AddComponent<Interactable>());
            nail.ident = Item.Ident.Nail;
            // The pick-up message is named by group and key, not by a LocalizedString component.
            Set(nail, "messageGroup", "game");
            Set(nail, "messageKey", "pick-nail");
            nail.audioClip = Clip("PickNail", 0.5f);
            SetLayer(go, "Interactable");
            return nail;
        }

        /// <summary>A wall outlet: the plugged-in light and radio, the cool-down effect, the charging sound and its two prompts.</summary>
        static Outlet BuildOutlet()
        {
            var go = Engine.Prefab(new GameObject("Outlet"));
            var collider = go.AddComponent<BoxCollider>();
            collider.isTrigger = true;
            // Unlike the nail and the escapee, the outlet's box is a 0.2 m cube centred on the
            // origin, because it hangs on a wall.
            collider.size = new Vector3(0.2f, 0.2f, 0.2f);
            var outlet = go.AddComponent<Outlet>();
            Set(outlet, "intr", go.AddComponent<Interactable>());
            Set(outlet, "visualLight", Child("VisualLight", go.transform));
            Set(outlet, "visualRadio", Child("VisualRadio", go.transform));
            Set(outlet, "visualEffect", Add<VisualEffect>("VisualEffect", go.transform));
            // The charging sound loops on its own ChargingSound child and starts with the Charging
            // clip.
            Set(outlet, "chargingAudioSource", Source(Child("ChargingSound", go.transform), Clip("Charging", 2f), true));
            Set(outlet, "stringCharge", Localized("StringCharge", go.transform, "game", "charge"));
            Set(outlet, "stringCancel", Localized("StringCancel", go.transform, "game", "charge-cancel"));
            SetLayer(go, "Interactable");
            return outlet;
        }

        /// <summary>The scene's NailedFigureManager with its prefab: the nailing timeline plays, then the finished figure shows.</summary>
        static NailedFigureManager BuildNailedFigureManager()
        {
            var prefab = Prefab<NailedFigure>("NailedFigure");
            // The finished figure is an empty Figure child. The FigureBeingNailed object next to
            // it carries the director that plays the nailing.
            var finished = Child("Figure", prefab.transform);
            var being = Add<FigureBeingNailed>("FigureBeingNailed", prefab.transform);
            var director = being.gameObject.AddComponent<PlayableDirector>();
            // A duration of 3 s is set on the director before it is handed to FigureBeingNailed.
            director.duration = 3d;
            Set(being, "director", director);
            Set(prefab, "root", finished);
            Set(prefab, "figureBeingNailed", being);

            // The manager is a scene object made by Add, not a prefab. It is given the prefab's
            // GameObject rather than its NailedFigure component.
            var manager = Add<NailedFigureManager>("NailedFigureManager");
            Set(manager, "nailedFigurePrefab", prefab.gameObject);
            return manager;
        }

        /// <summary>The scene's SightStealingSystem and its effect: a volume whose film grain and colour adjustments start neutral.</summary>
        static SightStealingSystem BuildSightStealingSystem()
        {
            var system = Add<SightStealingSystem>("SightStealingSystem");
            var effect = Add<SightStealingEffect>("SightStealingEffect", system.transform);
            var volume = effect.gameObject.AddComponent<Volume>();
            // The profile is created in memory and named here; nothing is loaded from disk.
            volume.profile = ScriptableObject.CreateInstance<VolumeProfile>();
            volume.profile.name = "SightStealingProfile";
            var grain = ScriptableObject.CreateInstance<FilmGrain>();
            // Film grain goes in switched off, and ColorAdjustments goes in with its default
            // values. Grain is added first, colour adjustments second.
            grain.active = false;
            volume.profile.components.Add(grain);
            volume.profile.components.Add(ScriptableObject.CreateInstance<ColorAdjustments>());
            // The effect points back at its parent system. GameScene later sets the system's
            // player field to the built player.
            Set(effect, "sightStealingSystem", system);
            Set(effect, "volume", volume);
            return system;
        }

        /// <summary>
        /// Creates a named GameObject, passes it to Engine.Prefab, and adds T to the object that
        /// call returns. So components always go onto the returned object.
        /// </summary>
        static T Prefab<T>(string name) where T : Component => Engine.Prefab(new GameObject(name)).AddComponent<T>();

        static CurrentRoom AddCurrentRoom(GameObject go)
        {
            // Every CurrentRoom made here is paired with a DungenCharacter on the same object;
            // GamePlayer does the same pairing inline.
            var room = go.AddComponent<CurrentRoom>();
            room.dungenCharacter = go.AddComponent<DungenCharacter>();
            return room;
        }

        /// <summary>A trigger sphere that hears the DetectableSounds of the listed types.</summary>
        static EnemyEar AddEar(Transform parent, Vector3 position, float radius, params DetectableSound.SoundType[] types)
        {
            var go = Child("Ear", parent);
            // The position is local to the parent, so the ear moves with the actor.
            go.transform.localPosition = position;
            var sphere = go.AddComponent<SphereCollider>();
            sphere.isTrigger = true;
            sphere.radius = radius;
            var ear = go.AddComponent<EnemyEar>();
            // The params array is copied into a new List, so the caller's array and the field do
            // not share storage.
            Set(ear, "detectableSounds", new List<DetectableSound.SoundType>(types));
            return ear;
        }


        static AudioSource Source(GameObject go, AudioClip clip, bool loop)
        {
            var source = go.AddComponent<AudioSource>();
            // The clip may be null, as for both enemy voices, which keep their clips in separate
            // fields.
            source.clip = clip;
            source.loop = loop;
            return source;
        }


        /// <summary>Walls and doors block sight; the player's own layer must stay out of it.</summary>
        static LayerMask SightMask() => LayerMask.GetMask(LayerManager.kNameObstacle, LayerManager.kNameSightObstacle);

        static GameObject Child(string name, Transform parent)
        {
            var go = new GameObject(name);
            // Passing false keeps the new object's local transform at identity, so the child
            // starts exactly at its parent's origin.
            go.transform.SetParent(parent, false);
            return go;
        }

        static void SetLayer(GameObject go, string layer)
        {
            int index = LayerMask.NameToLayer(layer);
            // GetComponentsInChildren with true includes the root and inactive children, so every
            // object in the hierarchy gets the layer. The name is resolved only once.
            foreach (var t in go.GetComponentsInChildren<Transform>(true)) t.gameObject.layer = index;
        }
    }
}
