/*
 * Provides property-change notification and command objects for view models. ObservableObject.Set
 * writes a backing field and raises PropertyChanged only when the value actually changes. Both
 * AsyncCommand types await their work, refuse to start again while a run is in progress, and raise
 * CanExecuteChanged before and after each run so bound controls can disable themselves meanwhile.
 * Exceptions from the work go to an optional handler. DelegateCommand<T> runs its action
 * synchronously and has no running state.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace EvnoVik.Desktop.Core.Mvvm;

/// <summary>
/// Just enough MVVM machinery to avoid pulling in a framework for it.
/// </summary>
public abstract class ObservableObject : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Returns false and raises nothing when EqualityComparer&lt;T&gt;.Default finds the values
    /// equal; CallerMemberName lets a property setter pass its own name without spelling it out.
    /// </summary>
    protected bool Set<T>(ref T field, T value, [CallerMemberName] string? name = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return false;
        }

        field = value;
        OnPropertyChanged(name);
        return true;
    }

    protected void OnPropertyChanged([CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}

public sealed class AsyncCommand : ICommand
{
    private readonly Func<Task> _execute;
    private readonly Func<bool>? _canExecute;
    private readonly Action<Exception>? _onError;
    private bool _running;

    public AsyncCommand(Func<Task> execute, Func<bool>? canExecute = null, Action<Exception>? onError = null)
    {
        _execute = execute;
        _canExecute = canExecute;
        _onError = onError;
    }

    public event EventHandler? CanExecuteChanged;

    /// <summary>
    /// False for the whole time a run is in progress, whatever the predicate says; a missing
    /// predicate counts as true.
    /// </summary>
    public bool CanExecute(object? parameter) => !_running && (_canExecute?.Invoke() ?? true);

    public async void Execute(object? parameter) => await ExecuteAsync();

    public async Task ExecuteAsync()
    {
        if (!CanExecute(null))
        {
            return;
        }

        // Set before the first await, so a second Execute arriving during the run sees CanExecute
        // false and returns at once.
        _running = true;
        RaiseCanExecuteChanged();
        try
        {
            await _execute();
        }
        catch (Exception ex)
        {
            _onError?.Invoke(ex);
        }
        finally
        {
            // Cleared in finally, so the command becomes usable again whether the work completed
            // or threw.
            _running = false;
            RaiseCanExecuteChanged();
        }
    }

    public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
}

/// <summary>
/// The parameterised twin of <see cref="AsyncCommand"/>: the binding's parameter reaches the work.
/// </summary>
public sealed class AsyncCommand<T> : ICommand
{
    private readonly Func<T?, Task> _execute;
    private readonly Func<T?, bool>? _canExecute;
    private readonly Action<Exception>? _onError;
    private bool _running;

    public AsyncCommand(Func<T?, Task> execute, Func<T?, bool>? canExecute = null, Action<Exception>? onError = null)
    {
        _execute = execute;
        _canExecute = canExecute;
        _onError = onError;
    }

    public event EventHandler? CanExecuteChanged;

    /// <summary>
    /// A parameter that is not a T, including null, reaches the predicate as default(T); for
    /// example, a string given to AsyncCommand&lt;int&gt; arrives as 0.
    /// </summary>
    public bool CanExecute(object? parameter) => !_running && (_canExecute?.Invoke(parameter is T t ? t : default) ?? true);

    public async void Execute(object? parameter) => await ExecuteAsync(parameter is T t ? t : default);

    public async Task ExecuteAsync(T? parameter)
    {
        if (!CanExecute(parameter))
        {
            return;
        }

        _running = true;
        RaiseCanExecuteChanged();
        try
        {
            await _execute(parameter);
        }
        catch (Exception ex)
        {
            _onError?.Invoke(ex);
        }
        finally
        {
            _running = false;
            RaiseCanExecuteChanged();
        }
    }

    public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
}

/// <summary>
/// A command that runs at once with the binding's parameter; a null parameter reaches the action.
/// </summary>
public sealed class DelegateCommand<T>(Action<T?> execute, Func<T?, bool>? canExecute = null) : ICommand
{
    public event EventHandler? CanExecuteChanged;

    /// <summary>
    /// Has no running flag, so the result depends only on the predicate, and is true when there is
    /// none.
    /// </summary>
    public bool CanExecute(object? parameter) => canExecute?.Invoke(parameter is T t ? t : default) ?? true;

    public void Execute(object? parameter) => execute(parameter is T t ? t : default);

    public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
}
