/*
 * Turns mouse input into board actions each frame. Fire1 selects a swappable rune; in the swipe
 * and puzzle play modes, holding the button and either dragging 20 world units or resting on a
 * square that RuneSwapAndMatch accepts starts a swap. Trident and shuffle buttons arrive as events
 * that only switch the mode, so the next Fire1 click is spent on the power instead of selecting.
 * Input stays paused until the game first reaches the GamePlay state and can be toggled through
 * ToggleInputHandling. The singleton set in Awake backs the static accessors for the mouse
 * position and the hovered square.
 */
using UnityEngine;

public class InputHandlerIc : MonoBehaviour
{
    private enum InputMode
    {
        Normal = 0,
        PowerTrident,
        PowerShuffle,
    };
	
	private static InputHandlerIc _mInstance = null;

	private bool mIsInitialized = false;

    ///-------------------------------------------------------
    //  Normal mode data
	private bool mPauseInput = true;
	private bool mButtonPressed = false;
	private Vector2 mSwapStartingPos = Vector2.zero;
	private SquareInfo mSqSelected;
	private SquareInfo mHighLighted;
	/// <summary>
	/// Records the pair most recently handed to RuneSwapAndMatch.BeginSwap.
	/// </summary>
	private SquareInfo[] mSwapping = new SquareInfo[2];

	private InputMode mMode = InputMode.Normal;
	
	//  Power related data
	public RunePowerTrident mTridentPower;
	public RunePowerShuffle mShufflePower;

    ///-------------------------------------------------------
    /// Mouse stuffs
    private Camera mCameraMain;
    
	/// <summary>
	/// Static so GetMousePos can answer while input is paused; Update refreshes both on every
	/// unpaused frame.
	/// </summary>
	private static Vector3 _OldMousePos = new Vector3();
	private static Vector3 _MousePosInWorld = new Vector3();

    private SquareInfo mMouseOverSq;

    ///-------------------------------------------------------
    ///-------------------------------------------------------
    void Awake()
    {
		_mInstance = this;
    }

	///-------------------------------------------------------
	void Start () 
    {
        mCameraMain = Camera.main;

		mSqSelected.Reset();
        
		AddEventHandlers();
    }

	///-------------------------------------------------------
	/// Unregister gameeventhandlers when destroyed
	void OnDestroy()
	{
		RemoveEventHandlers();
	}

    ///-------------------------------------------------------
    void Update() 
    {
		if (GameManagerIc.GetGameState() == GameManagerIc.GameState.GamePlay)
        {
            // Runs once only, so a later pause from ToggleInputHandling is not undone while the
            // state stays GamePlay.
            if (!mIsInitialized)
            {
                InitInputHandler();
                mIsInitialized = true;
            }
        }

        if (mCameraMain == null)
            mCameraMain = Camera.main;

		if (!mPauseInput)
		{
            // Only x and y of this point are used for the board lookup.
            Vector3 mousePos =  mCameraMain.ScreenToWorldPoint(Input.mousePosition);
            _OldMousePos = _MousePosInWorld;
		    _MousePosInWorld = mousePos;
            Vector2 worldPos = new Vector2(mousePos.x, mousePos.y);

            // Query board manager for the square this vector is in and retrieve the rune state
            SquareInfo info = BoardManager.GetSquareAt(worldPos);
            mMouseOverSq = info;
            // All click handling needs the cursor over a board square; the Fire2 and Fire3 checks
            // below run regardless.
            if (info.mSquare != null)
            {
                if (Input.GetButtonDown("Fire1"))
                {                 
                    // Mouse back to normal mode
                    if (mMode == InputMode.PowerShuffle)
                    {
                        // Signal that we want to use the shuffle
                        mMode = InputMode.Normal;
                        GameEventManagerIc.EnqueueEvent("ShuffleUsed", string.Empty);
                        
                    }
                    else if(HelpersGame.SquareCanHaveRunes(info.mSquare))
                    {
                        Rune rune = null;
                        if (info.mSquare.mState == SquareState.SQUARE_OCCUPIED)
                        {
                            rune = info.mSquare.mRune;
                        
                            // We have a rune, and when using trident mode, activated the trident
                            if (mMode == InputMode.PowerTrident)
                            {
                                mMode = InputMode.Normal;
                                // Signal that we want to use the trident
                                GameEventManagerIc.EnqueueEvent("TridentUsed", info);
                            }
                            else if (HelpersGame.CanSwap(info.mSquare))
                            {
                                mSwapStartingPos = worldPos;
                                mSqSelected = info;
                                BoardManager.SetSelection(info.mSquare, true);
                                mButtonPressed = true;
                            }

                            // just for tutorial
                            GameEventManagerIc.EnqueueEvent("ClickOnRune", string.Empty);
                        }
                        else
						{
							// An empty rune-holding square cancels trident mode; a pending shuffle
							// was already handled above.
							if (mMode == InputMode.PowerTrident)
							{
								mMode = InputMode.Normal;
								// Signal that we cannot use the trident
								GameEventManagerIc.EnqueueEvent("TridentNotUsed", string.Empty);
							}
						}
					}
					else
					{
						// release trident mode
						if (mMode == InputMode.PowerTrident)
						{
							mMode = InputMode.Normal;
							// Signal that we cannot use the trident
							GameEventManagerIc.EnqueueEvent("TridentNotUsed", string.Empty);
						}
						else if (mMode == InputMode.PowerShuffle)
						{
							mMode = InputMode.Normal;
							// Signal that we cannot use the shuffle
							GameEventManagerIc.EnqueueEvent("ShuffleNotUsed", string.Empty);
						}
					}
                }
                else if (Input.GetButton("Fire1"))
                {
                    // Dragging swaps only in the two swipe modes and puzzle mode; in other play
                    // modes a held button does nothing here.
                    if (PlayHandler.GetPlayMode() == GameTypes.MATCH3_SWIPE || 
                        PlayHandler.GetPlayMode() == GameTypes.MATCH3_SWIPE2 || PlayHandler.GetPlayMode() == GameTypes.MATCH3_PUZZLE)
                    {
                        if (mButtonPressed)
                        {
                            // Drag threshold in world units; below it, info stays the square under
                            // the cursor.
                            float quarterV = 20f;
                            Vector2 diff = worldPos - mSwapStartingPos;
                            Vector2 diffRaw = diff;
                            float magn = diff.magnitude;

						    // We have dragged the touch far enough,
						    // so we want to initiate some swapping
						    // here.
						    if (magn >= quarterV) 
					        { 
					    	    if (diff.x < 0) { diff.x = -diff.x; }
					    	    if (diff.y < 0) { diff.y = -diff.y; }

                                int ix = mSqSelected.mX;
                                int iy = mSqSelected.mY;

                                // The dominant axis picks one neighbour: e.g. from (3,4) a drag of
                                // (-25, 5) moves to (2,4). Rows run opposite to world Y, so an
                                // upward drag lowers iy.
                                if (diff.x >= diff.y)
						        {	
						    	    if (diffRaw.x < 0) { ix--; }
                                    else { ix++; }
						        }
						        else 
						        {
						    	    if (diffRaw.y < 0) { iy++; }
                                    else { iy--; }
						        }

                                info = BoardManager.GetSquareAt(ix, iy);
                            }

					        // We got a match with the cursor position or one square away
					        if (info.mSquare != null && RuneSwapAndMatch.CanSwap(mSqSelected, info))
					        {
                                RuneSwapAndMatch.BeginSwap(mSqSelected, info);
					            mSwapping[0] = mSqSelected;
                                mSwapping[1] = info;
                                BoardManager.SetSelection(mSqSelected.mSquare, false);
                                mSqSelected.Reset();
                                mButtonPressed = false;
                            }
                        }
                    }
                }
			    // Button released
		        else if (PlayHandler.GetPlayMode() == GameTypes.MATCH3_SWIPE 
                    ||  PlayHandler.GetPlayMode() == GameTypes.MATCH3_SWIPE2
                    ||  PlayHandler.GetPlayMode() == GameTypes.MATCH3_PUZZLE)
                { 
                    if (mButtonPressed)
                    {
                        BoardManager.SetSelection(mSqSelected.mSquare, false);
                    }

                    mButtonPressed = false;
                    mSqSelected.Reset();
                }
            }

            // The right button cancels a pending power or, if none is pending, activates the
            // trident directly; the middle button below does the same for the shuffle.
            if (Input.GetButtonDown("Fire2"))
            {
                if (mMode == InputMode.PowerTrident)
                {
                    mMode = InputMode.Normal;
					// Signal that we cannot use Trident
					GameEventManagerIc.EnqueueEvent("TridentNotUsed", string.Empty);
                }
                else if (mMode == InputMode.PowerShuffle)
                {
                    mMode = InputMode.Normal;
					// Signal that we cannot use Shuffle
					GameEventManagerIc.EnqueueEvent("ShuffleNotUsed", string.Empty);
                }
                else
                {
                    // TEST ACTIVATING TRIDENT
                    mTridentPower.ActivateTrident();
                }
            }

            if (Input.GetButtonDown("Fire3"))
            {
				if (mMode == InputMode.PowerTrident)
				{
					mMode = InputMode.Normal;
					// Signal that we cannot use Trident
					GameEventManagerIc.EnqueueEvent("TridentNotUsed", string.Empty);
				}
				else if (mMode == InputMode.PowerShuffle)
				{
					mMode = InputMode.Normal;
					// Signal that we cannot use Shuffle
					GameEventManagerIc.EnqueueEvent("ShuffleNotUsed", string.Empty);
				}
				else
				{
					// TEST ACTIVATING SHUFFLE
					mShufflePower.ActivateShuffle();
				}

            }
		}

        if (Input.GetKeyDown(KeyCode.F1))
            GenMiscHelpers.TakeScreenshot("Tog1");
    }

	///-------------------------------------------------------
	private void InitInputHandler()
	{
		mPauseInput = false;
	}

    ///-------------------------------------------------------
    public static void ToggleInputHandling(bool pEnable)
    {
		// Needs an instance from Awake; enabling before the first GamePlay frame also unpauses
		// input, because InitInputHandler only ever clears the flag.
		_mInstance.mPauseInput = !pEnable;
    }

	///-------------------------------------------------------
	private void AddEventHandlers()
	{
		GameEventManagerIc.AddHandler("TridentButtonClicked", this.GameEventHandler);
		GameEventManagerIc.AddHandler("ShuffleButtonClicked", this.GameEventHandler);
	}

	///-------------------------------------------------------
	private void RemoveEventHandlers()
	{
		GameEventManagerIc.RemoveHandler("TridentButtonClicked", this.GameEventHandler);
		GameEventManagerIc.RemoveHandler("ShuffleButtonClicked", this.GameEventHandler);
	}

	///-------------------------------------------------------
	private void GameEventHandler(GameEventIc pEvent)
	{
		// Only the mode changes here; the power is used or cancelled on the next click in Update.
		if (pEvent.mEventType == "TridentButtonClicked")
		{
			mMode = InputMode.PowerTrident;
		}
		else if (pEvent.mEventType == "ShuffleButtonClicked")
		{
			mMode = InputMode.PowerShuffle;
		}
	}
	
    ///-------------------------------------------------------
    public static Vector3 GetMousePos()
    {   
        // correctly return mouse pos if input is paused
        if (_mInstance.mPauseInput)
        {
            if (_mInstance.mCameraMain == null)
                _mInstance.mCameraMain = Camera.main;

            _OldMousePos = Input.mousePosition;
            _MousePosInWorld = _mInstance.mCameraMain.ScreenToWorldPoint(Input.mousePosition);
        }

        return _MousePosInWorld;
    }

    ///-------------------------------------------------------
    public static SquareInfo GetMouseOverSquare()
    {
        // Without an instance, a value with a null square and both coordinates -1 is returned.
        if (_mInstance != null)
        {
            return _mInstance.mMouseOverSq;
        }

        SquareInfo info = new SquareInfo(null, -1, -1);
        return info;
    }
};
