using Microsoft.Extensions.Configuration;
using Prism.Events;
using Zaltaria.Prodigi.Grpc.Generator;
using Zaltaria.Prodigi.ProdigiCommon.Service.Clients;
using Zaltaria.Prodigi.ProdigiCommon.Utils;

namespace Zaltaria.Prodigi.ProdigiCommon.Service;

/// <summary>
/// Joins the local event aggregator to the suite's event bus: the listed local events are sent to
/// the bus, and the bus's events from other applications are published locally.
/// </summary>
public abstract class BaseGrpcStarterService
{
    protected readonly IProdigiGrpcEventBusClient _prodigiGrpcEventBusClient;
    protected readonly IEventAggregator _eventAggregator;
    protected readonly IConfiguration _configuration;

    private readonly Dictionary<string, Action<CrossApplicationEventPayload>> _localPublishers = [];
    private readonly List<Action> _localUnsubscribers = [];
    private IDisposable? _eventBusSubscription;
    private CrossApplicationEventPayload? _payloadFromEventBus;
    private bool _payloadFromEventBusPublished;

    protected BaseGrpcStarterService(IProdigiGrpcEventBusClient prodigiGrpcEventBusClient, IEventAggregator eventAggregator,
        IConfiguration configuration)
    {
        _prodigiGrpcEventBusClient = prodigiGrpcEventBusClient;
        _eventAggregator = eventAggregator;
        _configuration = configuration;
    }

    public void Start()
    {
        BindGrpcServices();
        RegisterEventToPublishToEventBus();
        _eventBusSubscription = _prodigiGrpcEventBusClient.Subscribe(OnEventBusEvent);
    }

    public abstract void BindGrpcServices();

    protected abstract void RegisterEventToPublishToEventBus();

    protected void PropagateEventToGrpc<TEvent>() where TEvent : PubSubEvent<CrossApplicationEventPayload>, new()
    {
        var localEvent = _eventAggregator.GetEvent<TEvent>();
        _localPublishers[typeof(TEvent).Name] = localEvent.Publish;
        var token = localEvent.Subscribe(payload =>
        {
            // An event that came from the bus is not sent back to it, and is noted as published.
            if (ReferenceEquals(payload, _payloadFromEventBus))
            {
                _payloadFromEventBusPublished = true;
            }
            else
            {
                _prodigiGrpcEventBusClient.Publish(payload);
            }
        });
        _localUnsubscribers.Add(() => localEvent.Unsubscribe(token));
    }

    /// <summary>
    /// Publishes the local event named by the payload, unless an override already published it.
    /// </summary>
    protected virtual void PropagateEvents(CrossApplicationEventPayload crossPayload)
    {
        if (!_payloadFromEventBusPublished && _localPublishers.TryGetValue(crossPayload.EventId, out var publish))
        {
            publish(crossPayload);
        }
    }

    private void OnEventBusEvent(CrossApplicationEventPayload crossPayload)
    {
        // The bus also sends this application's own events back.
        if (crossPayload.Sender == NLogger.APP_NAME)
        {
            return;
        }

        NLogger.Debug($"Event bus: {crossPayload.EventId} from {crossPayload.Sender}", nameof(BaseGrpcStarterService));
        lock (_localPublishers)
        {
            _payloadFromEventBus = crossPayload;
            _payloadFromEventBusPublished = false;
            try
            {
                PropagateEvents(crossPayload);
            }
            finally
            {
                _payloadFromEventBus = null;
            }
        }
    }

    public void UnsubscribeToRPCEventBus()
    {
        _eventBusSubscription?.Dispose();
        _eventBusSubscription = null;
    }

    public virtual void Cleanup()
    {
        UnsubscribeToRPCEventBus();
        _localUnsubscribers.ForEach(unsubscribe => unsubscribe());
        _localUnsubscribers.Clear();
    }
}
