// Stand-in for NGUI's UISlicedSprite: a sprite that stretches between its border slices.
public class UISlicedSprite : UISprite
{
}
