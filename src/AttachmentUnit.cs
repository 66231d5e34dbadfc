/*
 * Serializable holder pairing an idle-view and a cutscene-view sprite renderer with a sprite
 * array; the constructor stores all three references as given.
 */
using UnityEngine;

[System.Serializable]
public class AttachmentUnit
{
    public SpriteRenderer attachRenderIdle;
    public SpriteRenderer attachRenderCutscene;
    public Sprite[] attachSprites = new Sprite[3];

    public AttachmentUnit(SpriteRenderer rendererIdle, SpriteRenderer rendererCutscene, Sprite[] sprites)
    {
        attachRenderIdle = rendererIdle;
        attachRenderCutscene = rendererCutscene;
        attachSprites = sprites;
    }
}
