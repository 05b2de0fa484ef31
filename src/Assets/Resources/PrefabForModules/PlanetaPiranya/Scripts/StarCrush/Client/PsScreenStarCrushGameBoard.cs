/*
 * Drives the in-battle screen of a StarCrush match. DoAwake spawns the game field, binds it to the
 * scene's "BattleCamera" and the debug labels, and shows the start splash. Init then starts the
 * countdown, and input controls are enabled only when it ends. After Init, each DoUpdate polls the
 * field's client status and leaderboard flag to refresh the time, score and high scores.
 * ProcessShitHappens routes server data (boost sets, sounds, quest frags, awards and wallet) to
 * sub-widgets. DoOnDestroy stops the ambient sound, hides input and destroys the field.
 */
using Belvatix;
using Belvatix.Audio;
using Belvatix.Global;
using Belvatix.Platform;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Контроллер, отвечающий за логику отображения игровой доски
/// </summary>
namespace ValbeZo
{
    class PsScreenStarCrushGameBoard : PsUiScreen
    {
        [SerializeField]
        private Text _labelDebugTitle_1; 
        [SerializeField]
        private Text _labelDebug_1;  
        [SerializeField]
        private Text _labelDebugTitle_2;
        [SerializeField]
        private Text _labelDebug_2;  
        [SerializeField]
        private Text _labelDebugTitle_3;
        [SerializeField]
        private Text _labelDebug_3;

        // UI
        [SerializeField]
        private Text _labelPing;

        [SerializeField]
        private BaseInput _baseInput = null;
        [SerializeField]
        private Text _timeLabel = null;

        [SerializeField]
        private Text _scoreLabel = null;

		[SerializeField]
		private StarCrushGameFieldManager _gameFieldPrefab = null;

        [SerializeField]
        private GameObject _mobileInput = null;

		[SerializeField]
		private GameObject _pcInput = null;

        [SerializeField]
        private GameObject _tvOsInput = null;

		[SerializeField]
		private Text _labelDebug = null;

		[SerializeField]
		private StarCrushGameFieldHighScore _highscores = null;

        public StarCrushGameFieldManager gameField { get; private set; }
        public StarCrushCameraInterpollation cameraInterpolation { get; private set; }

        private bool _isStarted = false;
        [SerializeField]
        private PsStartBattleDelay _startBattleDelay;

        private PsScreenExitFromBattle _exitFromBattle = null;

        /// <summary>
        /// Тип экрана
        /// </summary>
        public override Type type { get { return Type.GameRoom; } }

        [SerializeField]
        private FragsCounter _fragsCounter;

        [SerializeField]
        private PsGameBoardAwardController _awardController = null;

        [SerializeField]
        private GameObject _headerGO;

        /// <summary>
        /// Last values written to the labels. Starting at int.MinValue makes sure the first real
        /// status always writes the text.
        /// </summary>
        private int _prevUpdateLabelScore = int.MinValue;
        private int _prevUpdateLabelTime = int.MinValue;

        /// <summary>
        /// -1 means the match has no fixed length, so the timer counts up from the start instead of
        /// down.
        /// </summary>
        private int _matchDuration = -1;

        // -------------------------------------------------------------------------------
        // Публичные методы
        // -------------------------------------------------------------------------------
        public void Init(SpDataModel leaderQuestInfo, int matchDuration = -1)
        {
            _isStarted = true;

            _matchDuration = matchDuration;

             _labelDebugTitle_1.text = "MaxDelay:";
             _labelDebugTitle_2.text = "Ping:";
             _labelDebugTitle_3.text = "CurQueue:";

             // OnHideSplash is passed through the countdown and runs when it finishes, which calls
             // InitInput.
             StartSplashCounter(OnHideSplash);

             _fragsCounter.SetUp(leaderQuestInfo);
        }

        /// <summary>
        /// Each key is handled on its own and absent keys are skipped, so a message can carry any
        /// subset of them.
        /// </summary>
        public void ProcessShitHappens(SpDataModel dm)
        {
            if(dm.Contains("BoostSet"))
            {
                IList<SpDataModel> boostSet = dm.GetList("BoostSet");
                UpdateBoostButtons(boostSet);
            }

            if(dm.Contains("sSoundItems"))
            {
                string soundItems = dm.Get<string>("sSoundItems");

                // Sound names are separated by ';'. For example, "a;b" plays "a" and then "b", and
                // an empty string plays nothing.
                if (soundItems.Length > 0)
                {
                    string[] splittedSoundItems = soundItems.Split(';');

                    for (int i = 0; i < splittedSoundItems.Length; i++)
                    {
                        SpScriptSingleton<Belvatix.Audio.SpCommonAudioManager>.sharedInstance.Play(splittedSoundItems[i]);
                    }
                }
            }

            if (dm.Contains("LeaderQuestData"))
            {
                SpDataModel leaderQuestData = dm["LeaderQuestData"];

                // -1 stands for a value the message did not carry, and it is passed on as -1 to
                // the frags counter.
                int cooldown = -1;
                if (leaderQuestData.Contains("iCooldownTime"))
                {
                    cooldown = leaderQuestData.Get<int>("iCooldownTime");
                }

                int frag = -1;
                if (leaderQuestData.Contains("iFrag"))
                {
                    frag = leaderQuestData.Get<int>("iFrag");
                }

                _fragsCounter.UpdateFragsCounter(cooldown, frag);
            }

            if(dm.Contains("AwardData"))
            {
                SpDataModel awardData = dm["AwardData"];
                _awardController.SetUp(awardData);
            }

            if(dm.Contains("iWallet"))
            {
                int wallet = dm.Get<int>("iWallet");
                _awardController.SetEarnedMoney(wallet);
            }
        }

        public void SetPing(int pingValue)
        {
            _labelPing.text = (pingValue - 20).ToString();
        }

        public void OnBtnClickEsc()
        {
            // The exit dialog opens only while the base input is active, which is after the
            // countdown and before HideInputControls or DoStart turn it off.
            if(_baseInput.gameObject.activeSelf)
            {
                Belvatix.Audio.SpCommonAudioManager.PlayBtnClick();

                // The dialog reference is kept so HideInputControls can pop the dialog if input
                // stops while it is still open.
                _exitFromBattle = (PsScreenExitFromBattle) PsUiController.sharedInstance.PushScreenType(Type.ExitFromBattle, false);
                _exitFromBattle.Setup(OnExitFromBattleConfirm, OnExitFromBattleCancel);
            }
        }

        private void OnExitFromBattleConfirm()
        {
            // Confirming only sends a forced-finish request through the event dispatcher; no local
            // teardown happens here.
            SpEventDispatcher.sharedInstance.Send("on_need_gs_forced_finish_game", false);

            _exitFromBattle = null;
        }

        private void OnExitFromBattleCancel()
        {
            _exitFromBattle = null;
        }

        // -------------------------------------------------------------------------------
        // Защищенные и приватные методы
        // -------------------------------------------------------------------------------
		protected override void DoAwake()
		{
            // The order matters: the field must exist before the debug labels and camera are bound
            // to it. The camera is found by name, so without a "BattleCamera" object camGO is null
            // and GetComponent throws.
            PsUiController.sharedInstance.HideBattleBackgroundInMenu();

            SpPlatformManager.sharedInstance.SetBattleScreenResolution();

			gameField = Instantiate(_gameFieldPrefab).GetComponent<StarCrushGameFieldManager>();

			var camGO = GameObject.Find("BattleCamera");

            cameraInterpolation = camGO.GetComponent<StarCrushCameraInterpollation>();

            // The last argument is the parent object of the first debug value label, handed over
            // as the container for all the debug rows.
            gameField.InitDebugLabels(_labelDebugTitle_1, _labelDebug_1,
                _labelDebugTitle_2, _labelDebug_2,
                _labelDebugTitle_3, _labelDebug_3,
                _labelDebug_1.transform.parent.gameObject);

			gameField.Init(cameraInterpolation);

            ShowSplash();
		}

        protected override void DoStart()
        {
            Belvatix.Audio.SpCommonAudioManager.sharedInstance.Play("ambient_gameplay");

            // отключаем все прежние отображения
            _baseInput.gameObject.SetActive(false);

            _tvOsInput.SetActive(false);
            _mobileInput.SetActive(false);
            _pcInput.SetActive(false);
        }

        protected override void DoPressBackBtn()
        {
            if (PsUiController.sharedInstance.TopScreenIs(Type.GameRoom))
            {
                OnBtnClickEsc();
            }
        }

        protected override void DoOnDestroy()
        {
            // The audio manager and UI controller may already be gone during shutdown, so each is
            // checked with hasInstance before use.
            if (SpCommonAudioManager.hasInstance)
            {
                SpCommonAudioManager.sharedInstance.Stop("ambient_gameplay");
            }

            HideInputControls();

            if (PsUiController.hasInstance)
            {
                PsUiController.sharedInstance.TryHideBadWiFi();
            }

            if (gameField != null)
            {
                // The field was instantiated by this screen in DoAwake, so it is destroyed along
                // with it.
                Destroy(gameField.gameObject);
            }
        }

		protected override void DoUpdate()
		{
            if (!_isStarted)
                return;

			TryUpdateStatus();

			TryUpdateLeaderboard();
        }

        protected override void Setup() { }

        private void ShowSplash()
        {
            _startBattleDelay.gameObject.SetActive(true);
        }

        private void StartSplashCounter(Action onHideSplash)
        {
            _startBattleDelay.Init(HideSplash, onHideSplash);
        }

        private void HideSplash(Action onHideSplash)
        {
            // The countdown calls this with the callback it was given in StartSplashCounter, so
            // this passes control on to OnHideSplash.
            onHideSplash();
        }

        private void OnHideSplash()
        {
            InitInput();
        }

        private void UpdateBoostButtons(IList<SpDataModel> boostSet)
        {
            for(int i = 0; i < boostSet.Count; i++)
            {
                // Sends one dispatcher event per boost entry, each carrying that entry's data
                // model.
                SpEventDispatcher.sharedInstance.Send("on_need_gs_buttons_update", "common_data_model", boostSet[i]);
            }
        }

        private void InitInput()
        {
            _baseInput.gameObject.SetActive(true);
            // The input receives the screen's width in the units of its own RectTransform.
            _baseInput.Init(gameField, ((RectTransform)transform).rect.width);

            // The field calls HideInputControls when it stops taking input.
            gameField.SetStopUpdateInput(HideInputControls);

            _mobileInput.SetActive(true);
        }

        private void HideInputControls()
        {
            _baseInput.StopAllCoroutines();

            _baseInput.HideInputControls();
            _baseInput.gameObject.SetActive(false);

            _highscores.gameObject.SetActive(false);

            _headerGO.SetActive(false);

            // When an exit dialog was opened and not yet answered, the top screen is popped.
            if(_exitFromBattle != null)
            {
                PsUiController.StPopScreen();
            }
        }

        /// <summary>
        /// Проверяет не обновился ли статус, если обновился, то текущий счет и оставшееся время
        /// </summary>
		private void TryUpdateStatus()
		{
			var status = gameField.curClientStatus;

			// Only a fresh status is applied. MarkProcessed at the end clears the flag so the same
			// status is not applied twice.
			if (status.isUpdated)
			{
                int curScore = status.maxScore;

                int curSecondsFromStart = status.secondsFromStart;

                // The player's own status.score goes to the highscore list on every update, while
                // the score label shows maxScore.
                _highscores.UpdateScoreForPlayerId(gameField.clientId, status.score);

                if (_prevUpdateLabelTime != curSecondsFromStart)
                {
                    // Example: with _matchDuration 180 and 65 seconds elapsed, curTime is 115 and
                    // shows "1:55". In a match without a fixed length, 65 shows "1:05".
                    bool isInfinityMatch = _matchDuration == -1;

                    int curTime = curSecondsFromStart;

                    if(!isInfinityMatch)
                    {
                        curTime = _matchDuration - curSecondsFromStart;
                    }

                    var curMinutes = curTime / 60;
                    var curSeconds = curTime % 60;

                    _timeLabel.text = string.Format("{0}:{1:D2}", curMinutes, curSeconds);

                    _prevUpdateLabelTime = curSecondsFromStart;
                }

				if (_prevUpdateLabelScore != curScore)
				{
					_scoreLabel.text = curScore.ToString();
                    _prevUpdateLabelScore = curScore;
				}

				status.MarkProcessed();
			}
		}

        /// <summary>
        /// Проверяет не обновился ли список игроков в комнате
        /// </summary>
		private void TryUpdateLeaderboard()
		{
			// если что-то изменилось
			if (gameField.isLeaderboardChanged)
			{
				// Runs only when the field reports a change, and the whole list is replaced each
				// time.
				var leaderPlayerInfos = gameField.GetLeaderboard();
				_highscores.UpdateHighScores(leaderPlayerInfos);
			}
		}

    }
}
