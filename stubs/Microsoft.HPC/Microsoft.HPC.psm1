# Stand-in for HPC Pack's cmdlets (module Microsoft.HPC): the cmdlets and parameters that the
# cluster controller calls, over the cluster folder named by the HPC_CLUSTER environment setting:
# nodes.csv (Name, MachineGuid, State, Health, Groups, HPCJobsRunning) and jobs.csv (Id, State,
# MinCores, MinNodes). Names and values compare case-insensitively, as PowerShell's -eq does.

function Get-HpcNode {
    param([string] $State, [string] $Health, [string] $Name)
    Import-Csv (Join-Path $env:HPC_CLUSTER 'nodes.csv') | Where-Object {
        (!$State -or $_.State -eq $State) -and (!$Health -or $_.Health -eq $Health) -and (!$Name -or $_.Name -eq $Name)
    } | ForEach-Object { $_.HPCJobsRunning = [int] $_.HPCJobsRunning; $_ }
}

function Get-HpcMetricValue {
    param($Node, [string] $Name)
    [pscustomobject] @{ Metric = $Name; Value = [int] $Node.$Name }
}

function Get-HpcJob {
    param([int] $Id)
    $job = Import-Csv (Join-Path $env:HPC_CLUSTER 'jobs.csv') | Where-Object { [int] $_.Id -eq $Id }
    if (!$job) {
        Write-Error "The job $Id does not exist."
        return
    }
    [pscustomobject] @{ Id = [int] $job.Id; State = $job.State; MinCores = [int] $job.MinCores; MinNodes = [int] $job.MinNodes }
}
