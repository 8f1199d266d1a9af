/*
 * Sets up a map object that stands for a game, cartoon, cup or prize from a JSON model, and shows
 * its state. SetModel sets the id, type and reward, attaches a reward sprite to a "Star" child,
 * then calls Check. Check switches the "Basic" and "Inner" children and a click animation
 * depending on whether GameManager reports the entity complete or locked. Activate hands the
 * entity to the manager to open.
 */
using System;
using UnityEngine;
using ICode;
using LitJson;
using AssetsCore;

public class GameEntityControl : MonoBehaviour 
{
    [Tooltip("уникальный идентификатор игровой сущности (соответствует id игры в Model.json или id + action приза в Achievements.json)")]
    [SerializeField] public string Id;
    [Tooltip("тип игровой сущности")]
    [SerializeField] public EntityType Type;
    [Tooltip("уникальный идентификатор награды (награза задается в Achievements.json)")]
    [SerializeField] public string AchievementId;
    /// <summary>
    /// Set by Check: true only when a manager exists and reports this entity locked.
    /// </summary>
    protected bool _locked;
    internal GameManager _manager;

    /// <summary>
    /// Destroyed together with its sprite collection in OnDestroy.
    /// </summary>
    private tk2dSpriteFromTexture _sprite; // cache reference

    public bool IsPrize
    {
        get { return Type == EntityType.Prize;  }
    }

    public bool IsGame
    {
        get { return Type == EntityType.Game; }
    }

    public bool IsCartoon
    {
        get { return Type == EntityType.Cartoon; }
    }

    public void Check()
    {
        try
        {
            var inner = transform.FindChild("Inner");
            var basic = transform.FindChild("Basic");
            var anim = gameObject.GetComponent<Animator>();

            // When complete, a prize hides itself entirely. Anything else hides Basic and shows
            // Inner, but only when the start point is not in its first-time game.
            if (GameManager.IsComplete(this))
            {
                if (IsPrize)
                {
                    gameObject.SetActive(false);
                    return;
                }
                else
                {
                    if (basic)
                    {
                        basic.gameObject.SetActive(false);
                    }
                    if (inner != null && !FindObjectOfType<TrainmanStartpoint>().FirstTimeGame)
                    {
                        inner.gameObject.SetActive(true);
                    }

                }

                // The click-me animation stops once complete and runs again when unlocked; other
                // animator controllers are left as they are.
                if (anim != null && anim.runtimeAnimatorController.name == "SeasonClickMePoint")
                {
                    anim.enabled = false; 
                }



            }
            else
            {
                _locked = _manager != null && _manager.IsLocked(this);
                // Locked entities hide both children; unlocked ones show only Basic.
                if (_locked)
                {
                    if (basic)
                    {
                        basic.gameObject.SetActive(false);
                    }
                    if (inner)
                    {
                        inner.gameObject.SetActive(false);
                    }
                }
                else
                {
                    if (basic)
                    {
                        basic.gameObject.SetActive(true);
                    }
                    if (inner)
                    {
                        inner.gameObject.SetActive(false);
                    } 


                    if (anim != null && anim.runtimeAnimatorController.name == "SeasonClickMePoint")
                    {
                        anim.enabled = true;
                    }

                }
            }
        }
        catch (Exception ex)
        {
            // Any failure, such as a missing start point or animator controller, is logged and the
            // rest of Check is skipped.
            Debug.Log(ex);
        }
    }

    void OnDestroy()
    {
        if (_sprite != null)
        {
            // Destroys the whole collection object behind the star sprite, not just the sprite
            // component.
            Destroy(_sprite.GetComponent<tk2dBaseSprite>().Collection.gameObject);
        }
    }

    internal void SetModel(JsonData model)
    {
        Id = (string) model["id"];
        name = Id;
        // Only "cartoon", "cup" and "gift" are mapped explicitly, and any other type string
        // becomes Game. Cartoons also need a six-digit hex "color".
        switch((string)model["type"])
        {
            case "cartoon":
                Type = EntityType.Cartoon;
                gameObject.AddComponent<ColorControll>().PointsColor = HexToColor((string)model["color"]);
                break;
            case "cup":
                if (!model.Contains("reward"))
                {
                    // A cup without its own reward uses its id as the reward, so the branch below
                    // looks up an achievement with that id.
                    model["reward"] = Id;
                }
                Type = EntityType.Cup;
                break;
            case "gift":
                Type = EntityType.Prize;
                break;
            default:
                Type = EntityType.Game;
                break;
        }

        var star = FsmUtility.FindChild(gameObject, "Star", true);
        if (model.Contains("reward"))
        {
            AchievementId = (string)model["reward"];
			var type = AchievementManager.FindTypeById (AchievementId);
            if (star != null && type != null)
            {
                star.AddComponent<tk2dSpriteFromTexture>().Create(tk2dSpriteCollectionSize.PixelsPerMeter(500f),
                    type.Texture, tk2dBaseSprite.Anchor.MiddleCenter);
                _sprite = star.GetComponent<tk2dSpriteFromTexture>();
            }
        }
        else
        {
            // Without a reward, the entity's own id is its achievement id.
            AchievementId = Id;
        }

        Check();
    }

    Color HexToColor(string hex)
    {
        // Reads RRGGBB with no leading '#'. For example, "FF8000" gives (255,128,0), with alpha
        // forced to 255.
        byte br = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
        byte bg = byte.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
        byte bb = byte.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
        return new Color32(br, bg, bb, 255);
    }
    
    public void Activate()
    {
        _manager.Open(this);
    }

    public enum EntityType
    {
        Game,
        Prize,
        Cartoon,
        Cup
    }
}
