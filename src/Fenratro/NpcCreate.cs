/*
 * Builds a character from the appearance record found by appearanceId. The record's ModelName
 * fills the model path format, the prefab at that path is loaded and instantiated, and an
 * AvatarComponent applies the record to the new instance, which is stored in orignal. The async
 * variant does the same with async loading and logs the elapsed time when ApplyAsync calls back.
 * The third method reapplies the record to whatever orignal already holds.
 */
using UnityEngine;
using Fenratro;
using Fenratro.Utility;
using Fenratro.Features.Wearing;

public class NpcCreate : MonoBehaviour
{
    [SerializeField]
    private GameObject orignal;

    [SerializeField]
    private string appearanceId;

    [SerializeField]
    private AnimationClip clip;

    [Button]
    public void CreateAppearance() {
        var item = Game.Data.Get<Fenratro.Data.AppearanceItem>(appearanceId);
        var modelPath = string.Format(GameConfig.HumanModelPathFormat, item.ModelName);
        var prefab = Game.Resource.Load<GameObject>(modelPath);
        var newInstance = prefab.Instantiate();
        var com = new AvatarComponent(newInstance, false);
        com.Apply(item);
        orignal = newInstance;
    }

    [Button]
    public async void CreateAppearanceAsync() {
        System.DateTime startTime = System.DateTime.Now;
        var item = Game.Data.Get<Fenratro.Data.AppearanceItem>(appearanceId);
        var modelPath = string.Format(GameConfig.HumanModelPathFormat, item.ModelName);
        var request = Game.Resource.LoadAsync<GameObject>(modelPath);
        await request;
        // If loading gave no result, nothing is created and orignal keeps its earlier object.
        if (request.Result) {
            var newInstance = request.Result.Instantiate();
            var com = new AvatarComponent(newInstance, false);
            com.ApplyAsync(item, () => {
                Fenratro.Logger.Log("總總費時: " + System.DateTime.Now.Subtract(startTime) + "CreateAppearanceAsync appearanceId: " + appearanceId);
            });
            // orignal is assigned as soon as ApplyAsync is started, before its callback has run.
            orignal = newInstance;
        }
    }

    [ContextMenu("Create From Exist")]
    public void CreateAppearanceFromExist() {
        var item = Game.Data.Get<Fenratro.Data.AppearanceItem>(appearanceId);
        // orignal must already be set, either in the inspector or by an earlier create.
        var com = new AvatarComponent(orignal, false);
        com.Apply(item);
    }
}
