/*
 * Builds an alpha-only texture from a grid's wall sprites. It clears a texture whose size depends
 * on screen orientation and is scaled by the resolution factor. It then copies the pixels of each
 * cell's sprite into the texture, at the cell's world position converted to pixels. Rows run from
 * 0 up to rowCount minus 3, and the first and last columns are skipped.
 */
using UnityEngine;

public class WallMask
{
    public static Texture2D Generate(WallGrid grid, SpriteResolution res)
    {
        int resi = (int)res;

        // The base size is 288 by 455 in portrait and is swapped in landscape; r2x doubles it to
        // 576 by 910.
        int w = 288;
        int h = 455;

        if (Camera.main.pixelWidth > Camera.main.pixelHeight)
        {
            h = 288;
            w = 455;
        }

        Texture2D tex = new Texture2D(w * resi, h * resi, TextureFormat.Alpha8, false);
        tex.wrapMode = TextureWrapMode.Clamp;

        // Every pixel starts clear, so only copied sprite pixels end up non-transparent.
        for (int y = 0; y < tex.height; ++y)
        {
            for (int x = 0; x < tex.width; ++x)
            {
                tex.SetPixel(x, y, Color.clear);
            }
        }

        float pixelsPerUnit = 1f;

        for (int row = 0; row < grid.rowCount - 2; ++row)
        {
            for (int col = 1; col < grid.colCount - 1; ++col)
            {
                var go = grid[col, row];

                if (go != null)
                {
                    var ren = go.GetComponent<SpriteRenderer>();

                    if (ren != null)
                    {
                        var spr = ren.sprite;
                        var wallTex = spr.texture;

                        // Derived per sprite: a sprite 64 pixels wide and one unit wide gives 64.
                        pixelsPerUnit = Mathf.Round(spr.rect.width / spr.bounds.size.x);
                        Color[] cols = wallTex.GetPixels((int)spr.rect.x, (int)spr.rect.y, (int)spr.rect.width, (int)spr.rect.height);

                        Vector2 pos = go.transform.position;
                        pos.y += Block.Size.y - WallGrid.PerspHeight;

                        pos *= pixelsPerUnit;
                        int height = Mathf.RoundToInt(spr.rect.height);

                        int endy = (Mathf.RoundToInt(pos.y) + height);

                        // Trims the copy at the top edge: a 100-pixel sprite at y 400 in a
                        // 455-high texture copies 55 rows.
                        if (endy > tex.height)
                        {
                            height -= (endy - tex.height);
                        }

                        tex.SetPixels(
                            Mathf.RoundToInt(pos.x),
                            Mathf.RoundToInt(pos.y),
                            Mathf.RoundToInt(spr.rect.width),
                            height,
                            cols);
                    }
                }
            }
        }

        // Uploads the texture without mipmaps and makes it non-readable, so it cannot be read back
        // or edited afterwards.
        tex.Apply(false, true);

        return tex;
    }
}
