/*
 * Base page that answers the shared loading interactions with a loading indicator and error
 * dialogs while it is active. Handlers are registered in WhenActivated and disposed on
 * deactivation, so only active pages respond. ReactiveUI uses the most recently registered handler
 * that sets output, so the newest active page answers. When the page disappears it disposes its
 * view model's Disposable.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MobileTimesheet.Commons.Extensions;
using MobileTimesheet.Models.Exceptions;
using ReactiveUI;
using ReactiveUI.XamForms;

namespace MobileTimesheet.Modules
{
    public class BaseContentPage<TViewModel> : ReactiveContentPage<TViewModel>
        where TViewModel : BaseViewModel
    {
        #region Properties

        /// <summary>
        /// Subclasses can return false to skip registering; if no page handles an interaction,
        /// ReactiveUI's Handle fails with an unhandled-interaction error.
        /// </summary>
        protected virtual bool IsHandlingInteractions { get; } = true;

        #endregion

        #region Constructors
        
        public BaseContentPage()
        {
            this.WhenActivated(disposable =>
            {
                if (this.IsHandlingInteractions)
                {
                    Interactions.LoadingStarted.RegisterHandler(async arg =>
                    {
                        await HandleLoadingStarted();
                        arg.SetOutput(Unit.Default);
                    }).DisposeWith(disposable);

                    Interactions.LoadingFinished.RegisterHandler(async arg =>
                    {
                        await HandleLoadingFinished();
                        arg.SetOutput(Unit.Default);
                    }).DisposeWith(disposable);

                    Interactions.LoadingError.RegisterHandler(async arg =>
                    {
                        await HandleLoadingError(arg.Input);
                        arg.SetOutput(Unit.Default);
                    }).DisposeWith(disposable);
                }
            });
        }

        #endregion

        #region Handlers

        protected virtual Task HandleLoadingStarted()
        {
            UserDialogs.Instance.ShowLoading();
            return Task.CompletedTask;
        }

        protected virtual Task HandleLoadingFinished()
        {
            UserDialogs.Instance.HideLoading();
            return Task.CompletedTask;
        }

        protected virtual async Task HandleLoadingError(Exception exception)
        {
            UserDialogs.Instance.HideLoading();

            var error = exception;

            // The checks run in sequence on the same variable. An UnauthorizedAccessException
            // becomes the session message, whose text fails the next check, so it is not
            // overwritten.
            if (error is UnauthorizedAccessException)
            {
                error = new Exception("Your session is expired. Please login again.");
            }

            // A NoInternetException and a raw DNS failure message both become the same connection
            // hint.
            if (error is NoInternetException ||
                error.Message == "No such host is known")
            {
                error = new Exception("Please check your internet connection.");
            }

            await this.DisplayError(error);
        }

        #endregion

        #region Lifecycle

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            var viewModel = (BaseViewModel) ViewModel;
            viewModel?.Disposable?.Dispose();
        }
	    #endregion
    }
}
