/*
 * Builds a fixed-layout WinForms dialog in code and drives it through one ITeroWrapper. The
 * Authorize, Pair, Unpair and Sign Out buttons run their action through Run. Run blocks the UI
 * thread on the wrapper call, then rebuilds both combo boxes and the button states from
 * IsAuthorized and IsPaired; the form's Load runs the same refresh with no action. Sign In only
 * opens the authorization page in a browser, after which the user pastes the code and presses
 * Authorize. Choosing a doctor writes straight to AgentSettings.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace Acquisition_Agent.Wrappers.ITero
{
    /// <summary>
    /// iTero settings from Preferences: authorize the agent with a code from the iTero sign-in
    /// page, pair one of the related accounts, and choose the doctor that scan requests go to.
    /// </summary>
    public class ITeroSettingsDialog : Form
    {
        /// <summary>
        /// The single wrapper shared by every handler; its IsAuthorized and IsPaired drive what
        /// RefreshState shows.
        /// </summary>
        private readonly ITeroWrapper _itero = new ITeroWrapper();
        private readonly TextBox _textCode = new TextBox { Left = 120, Top = 12, Width = 250 };
        private readonly Button _buttonSignIn = new Button { Text = "Sign In...", Left = 380, Top = 10, Width = 90 };
        private readonly Button _buttonAuthorize = new Button { Text = "Authorize", Left = 380, Top = 40, Width = 90 };
        private readonly ComboBox _comboAccounts = new ComboBox { Left = 120, Top = 80, Width = 250, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly Button _buttonPair = new Button { Text = "Pair", Left = 380, Top = 78, Width = 90 };
        private readonly ComboBox _comboDoctors = new ComboBox { Left = 120, Top = 120, Width = 250, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly Label _labelStatus = new Label { Left = 12, Top = 160, Width = 460 };
        private readonly Button _buttonUnpair = new Button { Text = "Unpair", Left = 12, Top = 190, Width = 90 };
        private readonly Button _buttonRevoke = new Button { Text = "Sign Out", Left = 110, Top = 190, Width = 90 };
        /// <summary>
        /// Setting DialogResult makes this button close the dialog with OK.
        /// </summary>
        private readonly Button _buttonOk = new Button { Text = "OK", Left = 380, Top = 190, Width = 90, DialogResult = DialogResult.OK };

        public ITeroSettingsDialog()
        {
            Text = "iTero Settings";
            ClientSize = new Size(484, 225);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            AcceptButton = _buttonOk;

            Controls.AddRange(new Control[]
            {
                new Label { Text = "Authorization code:", Left = 12, Top = 15, Width = 105 }, _textCode, _buttonSignIn, _buttonAuthorize,
                new Label { Text = "Account:", Left = 12, Top = 83, Width = 105 }, _comboAccounts, _buttonPair,
                new Label { Text = "Doctor:", Left = 12, Top = 123, Width = 105 }, _comboDoctors,
                _labelStatus, _buttonUnpair, _buttonRevoke, _buttonOk
            });

            // An OAuth authorization-code request with the client id and redirect URI escaped; a
            // null setting becomes an empty value.
            _buttonSignIn.Click += (s, e) => Process.Start($"{AgentSettings.iTeroOAuthBaseUrl}/oauth2/authorize?response_type=code&client_id={Uri.EscapeDataString(AgentSettings.iTeroClientId ?? "")}&redirect_uri={Uri.EscapeDataString(AgentSettings.iTeroRedirectUri ?? "")}");
            // The pasted code is trimmed, and Wait blocks until the wrapper finishes; a failure
            // lands in Run's catch and is shown in the status label.
            _buttonAuthorize.Click += (s, e) => Run(() => _itero.AuthorizeCode(_textCode.Text.Trim(), CancellationToken.None).Wait());
            _buttonPair.Click += (s, e) => Run(() =>
            {
                // With no account selected nothing is paired, but the state is still refreshed.
                if (_comboAccounts.SelectedItem is RelatedAccount account)
                {
                    _itero.PairAccount(account.AccountId, CancellationToken.None).Wait();
                }
            });
            _buttonUnpair.Click += (s, e) => Run(() => _itero.UnPairAccount(CancellationToken.None).Wait());
            _buttonRevoke.Click += (s, e) => Run(_itero.RevokeAuthorization);
            // The choice is saved at once, not on OK. RefreshState's SelectedItem assignment
            // raises this too; a null selection writes nothing.
            _comboDoctors.SelectedIndexChanged += (s, e) =>
            {
                if (_comboDoctors.SelectedItem is PracticeDoctor doctor)
                {
                    AgentSettings.iTeroDoctorId = doctor.DoctorId;
                }
            };

            // The first state shown comes from a refresh with no step.
            Load += (s, e) => Run(null);
        }

        /// <summary>Runs one step, then shows the state that follows from it.</summary>
        private void Run(Action step)
        {
            try
            {
                Cursor = Cursors.WaitCursor;
                // A null step only refreshes.
                step?.Invoke();
                RefreshState();
            }
            catch (Exception ex)
            {
                // GetBaseException unwraps the AggregateException from Wait or Result to show the
                // inner message. When the step itself fails, RefreshState does not run and the
                // earlier lists stay.
                _labelStatus.Text = "Error: " + (ex.GetBaseException().Message);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        private void RefreshState()
        {
            // Both lists are rebuilt on every refresh. Accounts are listed only when authorized
            // but not paired, and doctors only once paired.
            _comboAccounts.Items.Clear();
            _comboDoctors.Items.Clear();

            if (_itero.IsAuthorized && !_itero.IsPaired)
            {
                _comboAccounts.Items.AddRange(_itero.GetRelatedAccounts(CancellationToken.None).Result.Cast<object>().ToArray());
            }

            if (_itero.IsAuthorized && _itero.IsPaired)
            {
                PracticeDoctor[] doctors = _itero.GetDoctorIds(CancellationToken.None).Result;
                _comboDoctors.Items.AddRange(doctors.Cast<object>().ToArray());
                // If no doctor matches the saved id, nothing is selected.
                _comboDoctors.SelectedItem = doctors.FirstOrDefault(d => d.DoctorId == AgentSettings.iTeroDoctorId);
            }

            // Three states: not signed in, signed in without a paired account, or paired with the
            // account number shown.
            _labelStatus.Text = !_itero.IsAuthorized ? "Not signed in to iTero." : !_itero.IsPaired ? "Signed in; no account paired." : $"Paired with account {_itero.AccountId}.";
            // Pair is enabled exactly in the state where the account list is filled.
            _buttonPair.Enabled = _itero.IsAuthorized && !_itero.IsPaired;
            _buttonUnpair.Enabled = _itero.IsPaired;
            _buttonRevoke.Enabled = _itero.IsAuthorized;
        }
    }
}
